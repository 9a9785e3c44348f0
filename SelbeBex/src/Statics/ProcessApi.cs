using System.Runtime.InteropServices;

namespace SelbeBex.Statics
{
    /// <summary>
    /// Window calls of user32 used on a process's main window (hide, show, bring to front).
    /// </summary>
    public static class ProcessApi
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(int hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);
    }
}
