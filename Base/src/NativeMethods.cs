using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Base
{
    public static class NativeMethods
    {
        const int ASSOCSTR_EXECUTABLE = 2;
        const uint WDA_NONE = 0, WDA_EXCLUDEFROMCAPTURE = 0x11;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern int AssocQueryString(int flags, int str, string assoc, string extra, StringBuilder result, ref uint length);

        [DllImport("user32.dll")]
        static extern bool SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);

        /// <summary>
        /// The program the system opens the file's type with, or null. Only the name's extension
        /// counts, so the file need not exist.
        /// </summary>
        public static string FindExecutable(string file)
        {
            string ext = sys.GetExtension(file);
            if (ext == "")
                return null;
            uint length = 1024;
            var result = new StringBuilder((int)length);
            return AssocQueryString(0, ASSOCSTR_EXECUTABLE, ext, null, result, ref length) == 0 ? result.ToString() : null;
        }

        /// <summary>Keeps the window out of (or back in) screen captures.</summary>
        public static void ExcludeFromCapture(Window window, bool exclude)
        {
            SetWindowDisplayAffinity(new WindowInteropHelper(window).Handle, exclude ? WDA_EXCLUDEFROMCAPTURE : WDA_NONE);
        }
    }
}
