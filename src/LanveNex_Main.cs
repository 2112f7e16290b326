/*
 * Keeps the program to a single instance with a named mutex built from the assembly name. A second
 * launch exits silently. Otherwise the hidden initial form runs, and the first command-line
 * argument is passed on as ImportFileZero.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UiSmartphone
{
    class LanveNex_Main
    {
        /// <summary>
        /// Win32 ERROR_ALREADY_EXISTS, which CreateMutex leaves as the last error when the named
        /// mutex already exists.
        /// </summary>
        private const Int32 ALREADY_EXISTS = 183;
        public LanveNex_Main() { }
        private static void Main(string[] args)
        {
            String mutexName = Assembly.GetExecutingAssembly().GetName().Name;
            IntPtr mutex = Win32.CreateMutex(IntPtr.Zero, true, mutexName);
            if (mutex != IntPtr.Zero)
            {
                // The handle is valid even when the mutex already exists, so only the last error
                // separates a second instance from the first.
                Int32 error = Marshal.GetLastWin32Error();
                if (error == ALREADY_EXISTS) return;
            }
            else
            {
                MessageBox.Show("Error creating mutex.", Properties.Resources.G_error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }
            InitialHiddenForm hiddenForm = new InitialHiddenForm();
            if (args.Length > 0) hiddenForm.ImportFileZero = args[0];
            Application.Run(hiddenForm);
        }
    }

}
