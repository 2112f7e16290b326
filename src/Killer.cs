using System;
using System.Diagnostics;

namespace UiSmartphone
{
    /// <summary>
    /// Ends the whole program at once, whatever forms are still open.
    /// </summary>
    internal class Killer
    {
        internal static void KillProg()
        {
            Win32.TerminateProcess(new IntPtr(Process.GetCurrentProcess().Id), IntPtr.Zero);
        }
    }
}
