/*
 * Stand-in for Windows' user32 on Linux, loaded by Mono as libuser32.so for the window-station
 * and desktop calls of FrameWork's ServiceHelper.ShowForm. Linux has no window stations: each
 * call succeeds with a fixed handle, so ShowForm goes on to Application.Run, which Mono's
 * WinForms draws on the X display.
 */
int GetDesktopWindow(void) { return 1; }
void *GetProcessWindowStation(void) { return (void *)1; }
void *GetThreadDesktop(void *thread) { return (void *)2; }
void *OpenWindowStation(const char *name, int inherit, int access) { return (void *)3; }
void *OpenDesktop(const char *name, unsigned flags, int inherit, unsigned access) { return (void *)4; }
void *CloseDesktop(void *desktop) { return (void *)1; }
void *SetThreadDesktop(void *desktop) { return (void *)1; }
void *SetProcessWindowStation(void *station) { return (void *)1; }
void *CloseWindowStation(void *station) { return (void *)1; }
