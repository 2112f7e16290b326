using System;
using System.Windows.Forms;

namespace UiSmartphone
{
	internal class InputMode
	{
		/// <summary> This enumeration describes the possible input modes </summary>
		public enum InputType
		{
			/// <summary>Spell mode</summary>
			Spell = 0, // SIP_INPUTMODE_NORMAL
			/// <summary>T9 mode</summary>
			T9 = 1, // SIP_INPUTMODE_T9
			/// <summary>Number mode</summary>
			Numbers = 2, // SIP_INPUTMODE_NUMBER
			/// <summary>Text mode</summary>
			Text = 3, // SIP_INPUTMODE_FULLTEXT
		}

		private const int GW_CHILD = 5;
		// for textbox input mode
		private const uint EM_SETINPUTMODE = 0x00DE;

		public InputMode()
		{
		}

		/// <summary> Sets the input mode of a control </summary>
		/// <remarks> A call to this function does not affect the current input mode. The call
		/// set the input method as if the user had changed it manually. </remarks>
		/// <param name="ctrl"> The control whose input mode will be changed </param>
		/// <param name="mode"> Desired inputmode </param>
		public static void SetInputMode(Control ctrl, InputType mode)
		{
			// Get the handle of the window that recieved the input
			ctrl.Capture = true;
			IntPtr hwndControl = Win32.GetCapture();
			ctrl.Capture=false; 

			// Get a handle to the actual input edit box
			IntPtr hwndEdit = Win32.GetWindow(hwndControl, GW_CHILD);

			// Change the inputmode
			Win32.SendMessage(hwndEdit, EM_SETINPUTMODE, 
				0u, (uint) mode);
		}
	}
}
