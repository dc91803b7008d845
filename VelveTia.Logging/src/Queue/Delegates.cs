namespace VelveTia.Logging.Queue
{
    /// <summary>
    /// 队列消息回调的委托
    /// </summary>
    /// <param name="message">消息</param>
    public delegate bool Delegate_QueueCallback(MessageInfo message);
}
