/*
 * Declares the user32 window calls: find a window by class or title, test whether it is minimized,
 * restore it and bring it to the foreground. Also derives the title that a folder's window
 * carries.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WindowsPhonePCApp.Utility
{
    internal static class NativeMethods
    {
        internal enum ShowWindowEnum
        {
            /// <summary>
            /// 9 is the Win32 SW_RESTORE value for ShowWindow.
            /// </summary>
            Restore = 9
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, ShowWindowEnum flags);

        /// <summary>
        /// Either argument may be null to match any window; the result is IntPtr.Zero when nothing
        /// matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// The title that Explorer gives the window of a folder: the folder's name.
        /// </summary>
        internal static string GetWindowName(string folder)
        {
            // Trailing separators are trimmed first, because GetFileName of "C:\Apps\" is empty;
            // after trimming it gives "Apps".
            return Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }
    }
}
