/*
 * Puts Unicode text on the native clipboard and reads it back. For writing, a managed string is
 * copied into a locally allocated native block that is handed to the clipboard.
 */
using System;
using System.Runtime.InteropServices;

namespace UiSmartphone {
    class Clipboard {
        static int allocFlags = 0x42;
        static int unicodeFormat = 13;

        static IntPtr StringToPointer(string val) {
            IntPtr ptr = IntPtr.Zero;
            if (val == null)
                return IntPtr.Zero;

            // Two bytes per UTF-16 character plus room for one more after the text, so a
            // 5-character string asks for 12 bytes.
            ptr = Win32.LocalAllocCE(allocFlags, (val.Length + 1) * 2);
            if (ptr == IntPtr.Zero)
                throw new OutOfMemoryException();
            Marshal.Copy(val.ToCharArray(), 0, ptr, val.Length);
            return ptr;
        }

        public static bool SetClipboardText(IntPtr hWnd, string text) {
            IntPtr hMem = IntPtr.Zero;

            // If the clipboard cannot be opened, nothing is allocated and false is returned.
            if (!Win32.OpenClipboard(hWnd))
                return false;

            hMem = StringToPointer(text);
            Win32.EmptyClipboard();
            // The block is handed over only after EmptyClipboard has removed the previous
            // contents.
            Win32.SetClipboardData((uint)unicodeFormat, hMem);
            Win32.CloseClipboard();
            return true;

        }

        public static string GetClipboardText(IntPtr hWnd) {
            Win32.OpenClipboard(hWnd);
            IntPtr p = Win32.GetClipboardData((uint)unicodeFormat);
            string text = Marshal.PtrToStringUni(p);
            Win32.CloseClipboard();
            return text;
        }

        public static bool IsClipboardTextAvailable() {
            return Win32.IsClipboardFormatAvailable((uint)unicodeFormat);
        }
    }
}
