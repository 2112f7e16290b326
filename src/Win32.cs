/*
 * Declares P/Invoke bindings to the Windows CE libraries coredll.dll and aygshell.dll for window,
 * clipboard, process, mutex and keypad calls. Each member is a static extern with no managed
 * logic. The paste entry form calls GetFocus from here.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UiSmartphone
{
    internal class Win32
    {
        #region General

        [DllImport("coredll.dll")]
        public static extern IntPtr SetCapture(
            IntPtr hWnd
            );
        
        [DllImport("aygshell.dll")]
        public static extern bool SHDoneButton(IntPtr hWnd, UInt32 dwState);

        /// <summary>
        /// GetWindowLong and SetWindowLong are each bound twice: these take UInt32 values, while
        /// GetWindowLong32 and SetWindowLong32 map the same exports with int through EntryPoint.
        /// </summary>
        [DllImport("coredll.dll")] 
        public static extern UInt32 SetWindowLong(IntPtr hWnd, 
            int nIndex, UInt32 dwNewLong);

        [DllImport("coredll.dll")] 
        public static extern UInt32 GetWindowLong(IntPtr hWnd, 
            int nIndex);
        #endregion

        #region Keypad Library

        /// <summary>
        /// With SetLastError set, the failure code of a false return can be read through
        /// Marshal.GetLastWin32Error. OutputBuffer is a managed array filled in place, and
        /// BytesReturned reports how many bytes were written.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool KernelIoControl(int IoControlCode, 
              IntPtr InputBuffer, int InputBufferSize, 
              byte[] OutputBuffer, int OutputBufferSize, 
              ref int BytesReturned);


        #endregion

        #region Clipboard

        /// <summary>
        /// Clipboard calls follow the Win32 order: OpenClipboard must succeed before
        /// GetClipboardData, SetClipboardData or EmptyClipboard, and CloseClipboard must follow
        /// them.
        /// </summary>
        [DllImport("Coredll.dll")]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("Coredll.dll")]
        public static extern bool CloseClipboard();

        [DllImport("Coredll.dll")]
        public static extern bool EmptyClipboard();

        [DllImport("Coredll.dll")]
        public static extern bool IsClipboardFormatAvailable(uint uFormat);

        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern IntPtr GetClipboardData(uint uFormat);

        /// <summary>
        /// On success SetClipboardData takes ownership of hMem, such as a block from LocalAllocCE,
        /// so the caller must not free it afterwards.
        /// </summary>
        [DllImport("Coredll.dll")]
        public static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        /// <summary>
        /// Binds LocalAlloc under another name; it returns a zero handle on failure.
        /// </summary>
        [DllImport("coredll", EntryPoint = "LocalAlloc", SetLastError = true)]
        public static extern IntPtr LocalAllocCE(int uFlags, int uBytes);


        #endregion

        

        

        #region keypad press

       

        /// <summary>
        /// SystemParametersInfo bound for string results; returnString needs a capacity of at least
        /// stringLen characters for the call to fill it.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        internal static extern int SysParamAsString(int paramType, int stringLen, System.Text.StringBuilder returnString, int winIni); 

        [DllImport("coredll.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CreateProcess(
          String imageName,
          String cmdLine,
          // SECURITY_ATTRIBUTES structure set to all zeroes.
          IntPtr lpProcessAttributes,
          // SECURITY_ATTRIBUTES structure set to all zeroes.
          IntPtr lpThreadAttributes,
          bool boolInheritHandles,
          int dwCreationFlags,
          IntPtr lpEnvironment,
          IntPtr lpszCurrentDir,
          // Allocated enough space to hold a STARTUPINFO structure.
          Byte[] si,
          // Allocated enough space to hold a PROCESS_INFORMATION structure.
          ProcessInfo pi);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        internal static extern IntPtr GetCapture();

        [DllImport("coredll.dll")]
        internal static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        /// <summary>
        /// All message parameters are passed as 32-bit unsigned values.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);



        /// <summary>
        /// Kills a process based on its process ID (PID)
        /// </summary>
        /// <param name="pID">The PID of the process to kill.</param>
        /// <param name="exitCode">
        /// This exit code will be applied to terminated threads, the exit code of the application,
        /// and refuse to call DllMain if not previously terminated.
        /// </param>
        /// <returns>1 if the operation was successful, 0 on failure.</returns>
        [DllImport("CoreDll.dll", SetLastError = true)]
        public static extern int TerminateProcess(IntPtr pID, IntPtr exitCode);

        [DllImport("coredll.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong32(IntPtr hWnd, int index);

        [DllImport("coredll.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong32(IntPtr hWnd, int index, int newVal);

        /// <summary>
        /// Binds the Unicode CreateMutexW export; with SetLastError set, callers can check
        /// afterwards whether a named mutex already existed.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateMutexW", SetLastError = true)]
        internal static extern IntPtr CreateMutex(IntPtr attributes,
                                  bool initOwner,
                                  String mutexName);

        #endregion

    }
}
