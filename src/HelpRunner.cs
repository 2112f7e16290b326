using System;
using UiSmartphone;

namespace UiSmartphone
{
	internal class HelpRunner
	{
		public HelpRunner()
		{
		}

		// Launch the help file
		public static void HelpContents()
		{
			ProcessInfo procInfo = new ProcessInfo();
			byte [] buffer = new byte [128];
			string helpCommand = "";
			// Smartphone opens the help page in the browser with a plain path; other devices use
			// PegHelp with a "file:" URL from getPath.
			if (ConfigProvider.Instance.IsSmartphone)
			{
				helpCommand = "iexplore.exe";
			}
			else
			{
				helpCommand = "PegHelp.exe";
			}
			// The launched process is not waited on: its handles are closed at once, and the
			// call's return value is ignored.
			Win32.CreateProcess(helpCommand, getPath(),
				IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero,
				IntPtr.Zero, buffer, procInfo );
			Win32.CloseHandle(procInfo.processHandle);
			Win32.CloseHandle(procInfo.threadHandle);
			return ;
		}		

		private static string getPath()
		{
			if (ConfigProvider.Instance.IsSmartphone)
			{
				return "\\Windows\\LanveNex.htm";
			}
			else
			{
				return "file:\\Windows\\LanveNex.htm";
			}
		}
	}

	// used in CreateProcess call
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal class ProcessInfo 
	{
		public IntPtr processHandle;
		public IntPtr threadHandle;
		public int ProcID;
		public int ThreadID;
	} 
}
