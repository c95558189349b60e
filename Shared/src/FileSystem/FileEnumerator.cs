/*
 * Enumerates, with FindFirstFile/FindNextFile, the files in a folder that match a filter, and also
 * those in its subdirectories when AllDirectories is given. The constructor builds a single
 * sequence: the start folder, then each subdirectory that DirectoryEnumerable yields, each
 * searched with the same filter. The IEnumerator members only forward to that sequence's
 * enumerator, so no folder is searched before the first MoveNext. Directory entries themselves are
 * never returned.
 */
namespace Shared.FileSystem {
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;
   using System.Linq;
   using System.Runtime.InteropServices;
   using System.Security;

   [SuppressUnmanagedCodeSecurity]
   internal class FileEnumerator : IEnumerator<IFileSystemData> {
      private readonly IEnumerator<IFileSystemData> files;

      public FileEnumerator(IFileSystemHelper fileSystemHelper, string path, string filter, SearchOption searchOption, SearchFilters searchFilters) {
         IEnumerable<string> directories = new[] { path };
         if (searchOption == SearchOption.AllDirectories) {
            // the subdirectories, recursively, as the DirectoryEnumerator finds them
            directories = directories.Concat(new DirectoryEnumerable(fileSystemHelper, path, "*", searchOption, null).Select(d => d.FullName));
         }

         // SelectMany runs FindFiles on one folder at a time as the caller advances, so each find
         // handle is open only while its folder is read and is closed when the enumerator is
         // disposed.
         this.files = directories.SelectMany(d => FindFiles(d, filter, searchFilters)).GetEnumerator();
      }

      public IFileSystemData Current {
         get {
            return files.Current;
         }
      }

      object IEnumerator.Current {
         get {
            return files.Current;
         }
      }

      public bool MoveNext() {
         return files.MoveNext();
      }

      public void Reset() {
         files.Reset();
      }

      public void Dispose() {
         files.Dispose();
      }

      private static IEnumerable<IFileSystemData> FindFiles(string path, string filter, SearchFilters searchFilters) {
         var win32FileInfo = new Win32FindFileInfo();
         // The path and filter are combined before MakeLongFilename: for example, C:\a and *.xap
         // give C:\a\*.xap.
         using (var hndFindFile = NativeMethods.FindFirstFile(FileSystemHelper.MakeLongFilename(Path.Combine(path, filter)), win32FileInfo)) {
            // An invalid handle skips the loop, so a folder with no match yields nothing and
            // throws nothing here.
            var areItemsLeft = !hndFindFile.IsInvalid;
            while (areItemsLeft) {
               // skip directories and the files that the filters exclude
               var excluded = FileAttributes.Directory | (searchFilters == null ? 0 : searchFilters.ExcludedAttributes);
               // Directory is always in the mask, so "." and ".." never pass. With
               // ExcludedAttributes = Hidden, an Archive file passes, but a file that is both
               // Archive and Hidden is skipped.
               if ((win32FileInfo.dwFileAttributes & excluded) == 0) {
                  yield return new FileSystemData(path, win32FileInfo);
               }

               // The same Win32FindFileInfo object is refilled by each call, which is why
               // FileSystemData takes its full name when it is constructed.
               areItemsLeft = NativeMethods.FindNextFile(hndFindFile, win32FileInfo);
               if (!areItemsLeft) {
                  var hrForLastWin32Error = (uint) Marshal.GetHRForLastWin32Error();
                  // When the search stops, the last Win32 error is read as an HRESULT. The one
                  // value compared here ends the loop quietly, and any other is thrown as an
                  // exception.
                  if (hrForLastWin32Error != 2147942418) {
                     Marshal.ThrowExceptionForHR((int) hrForLastWin32Error);
                  }
               }
            }
         }
      }
   }
}
