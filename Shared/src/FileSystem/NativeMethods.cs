/*
 * Declares, through P/Invoke, the kernel32 file functions that the file system code calls, with
 * the managed shapes their arguments need. SetLastError = true keeps each call's Win32 error for
 * Marshal.GetHRForLastWin32Error, which FileEnumerator reads after FindNextFile. CharSet.Unicode
 * selects the wide-character entry points for the functions that take strings. Find handles come
 * back as SafeFindHandle, so FindClose releases them when they are disposed or finalized.
 */
namespace Shared.FileSystem {
   using System;
   using System.IO;
   using System.Runtime.InteropServices;
   using Microsoft.Win32.SafeHandles;

   internal static class NativeMethods {
      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern SafeFindHandle FindFirstFile(string fileName, [In, Out] Win32FindFileInfo data);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool FindNextFile(SafeFindHandle findFile, [In, Out] Win32FindFileInfo data);

      [DllImport("kernel32.dll", SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool FindClose(IntPtr findFile);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool GetFileAttributesEx(string fileName, int infoLevel, ref WIN32_FILE_ATTRIBUTE_DATA fileData);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool DeleteFileW(string fileName);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool RemoveDirectory(string pathName);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool CreateDirectory(string pathName, IntPtr securityAttributes);
   }

   /// <summary>
   /// Zero and -1 both count as invalid, and FindFirstFile returns -1 on failure, which
   /// FileEnumerator tests through IsInvalid.
   /// </summary>
   internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid {
      /// <summary>
      /// The marshaller creates the handle through this private constructor; true makes the wrapper
      /// own the handle and release it.
      /// </summary>
      private SafeFindHandle() : base(true) {
      }

      protected override bool ReleaseHandle() {
         return NativeMethods.FindClose(handle);
      }
   }

   /// <summary>
   /// Being a class, it is passed by reference, so [In, Out] lets each native find call fill the
   /// same object. The fields follow the native find-data layout in order.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   internal class Win32FindFileInfo {
      public FileAttributes dwFileAttributes;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
      /// <summary>
      /// The size is split into two halves: size = nFileSizeHigh × 2^32 + nFileSizeLow, so a high
      /// of 1 and a low of 5 give 4,294,967,301 bytes.
      /// </summary>
      public uint nFileSizeHigh;
      public uint nFileSizeLow;
      public uint dwReserved0;
      public uint dwReserved1;
      /// <summary>
      /// ByValTStr marshals inline arrays of exactly that many UTF-16 characters, matching the
      /// native structure's fixed buffers.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string cFileName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
      public string cAlternateFileName;
   }

   [StructLayout(LayoutKind.Sequential)]
   internal struct WIN32_FILE_ATTRIBUTE_DATA {
      public int dwFileAttributes;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
      public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
      public uint nFileSizeHigh;
      public uint nFileSizeLow;
   }

   /// <summary>
   /// Standard is 0, the GetFileAttributesEx level whose result has the layout of
   /// WIN32_FILE_ATTRIBUTE_DATA.
   /// </summary>
   internal enum GetFileExInfoLevels {
      Standard,
      MaxInfoLevel
   }
}
