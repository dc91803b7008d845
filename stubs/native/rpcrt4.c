/*
 * Stand-in for Windows' rpcrt4 on Linux, loaded by Mono as librpcrt4.so for FrameWork's
 * ServiceHelper: there is no RPC client to impersonate, so both calls report RPC_S_OK (0).
 */
void *RpcImpersonateClient(int binding) { return (void *)0; }
void *RpcRevertToSelf(void) { return (void *)0; }
