/*
 * Lists the subdirectories that match a wildcard filter through the Win32 find-file calls,
 * returning one per MoveNext and skipping files, the dot entries and directories with any excluded
 * attribute. In recursive mode each SearchContext queues the accepted subdirectories of its
 * folder. Once that folder is exhausted, its context is parked on contextStack while the
 * enumerator descends into a queued subdirectory, and it is popped back when that subtree ends.
 * Only one find handle is open at a time.
 */
namespace Shared.FileSystem {
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;
   using System.Runtime.InteropServices;
   using System.Security;

   [SuppressUnmanagedCodeSecurity]
   internal class DirectoryEnumerator : IEnumerator<IFileSystemData> {
      private readonly IFileSystemHelper fileSystemHelper;
      private string path;
      private string filter;
      private SearchOption searchOption;
      private SearchFilters searchFilters;
      private Stack<SearchContext> contextStack;
      private SearchContext currentContext;
      private SafeFindHandle hndFindFile;
      private Win32FindFileInfo win32FileInfo;
      /// <summary>
      /// Scratch buffer that the find calls write into. An accepted entry's buffer becomes
      /// win32FileInfo, and a new scratch buffer replaces it.
      /// </summary>
      private Win32FindFileInfo tempWin32FileInfo = new Win32FindFileInfo();

      public DirectoryEnumerator(IFileSystemHelper fileSystemHelper, string path, string filter, SearchOption searchOption, SearchFilters searchFilters) {
         this.fileSystemHelper = fileSystemHelper;
         this.path = path;
         this.filter = filter;
         this.searchOption = searchOption;
         this.searchFilters = searchFilters;

         this.currentContext = new SearchContext(path);

         if (searchOption == SearchOption.AllDirectories) {
            this.contextStack = new Stack<SearchContext>();
         }
      }

      public IFileSystemData Current {
         get {
            var data = new FileSystemData(path, win32FileInfo);
            return data;
         }
      }

      object IEnumerator.Current {
         get {
            var data = new FileSystemData(path, win32FileInfo);
            return data;
         }
      }

      /// <summary>
      /// Traversal state for one folder. AreItemsLeft turns false when the find calls run out, and
      /// SubdirectoriesToProcess is created on the first accepted subdirectory.
      /// </summary>
      private class SearchContext {
         public readonly string Path;
         public Stack<string> SubdirectoriesToProcess;
         public bool AreItemsLeft = true;
         public SearchContext(string path) {
            this.Path = path;
         }
      }

      public bool MoveNext() {
         // a loop, not recursion: skipping many entries must not deepen the stack
         while (true) {
            if (currentContext.AreItemsLeft) {
               // do the find next or find first thing
               if (hndFindFile == null) {
                  var longPath = FileSystemHelper.MakeLongFilename(Path.Combine(path, filter));
                  // A failed FindFirstFile, for any reason, just marks the folder empty without
                  // throwing.
                  hndFindFile = NativeMethods.FindFirstFile(longPath, tempWin32FileInfo);
                  currentContext.AreItemsLeft = !hndFindFile.IsInvalid;
               } else {
                  currentContext.AreItemsLeft = NativeMethods.FindNextFile(hndFindFile, tempWin32FileInfo);
                  if (!currentContext.AreItemsLeft) {
                     var hrForLastWin32Error = (uint) Marshal.GetHRForLastWin32Error();
                     // Any failure other than this one HRESULT is raised as an exception. This
                     // value ends the folder quietly.
                     if (hrForLastWin32Error != 2147942418) {
                        Marshal.ThrowExceptionForHR((int) hrForLastWin32Error);
                     }
                  }
               }
            }

            // if there are still items left then do stuff
            if (currentContext.AreItemsLeft) {
               // skip any files
               if ((tempWin32FileInfo.dwFileAttributes & FileAttributes.Directory) != FileAttributes.Directory) {
                  continue;
               }

               // skip "." and ".." folders
               if ((tempWin32FileInfo.cFileName == ".") || (tempWin32FileInfo.cFileName == "..")) {
                  continue;
               }

               // skip the folders that the filters exclude
               if ((searchFilters != null) && ((tempWin32FileInfo.dwFileAttributes & searchFilters.ExcludedAttributes) != 0)) {
                  // A directory with any bit of ExcludedAttributes set is skipped before it is
                  // queued, so its whole subtree is left out too.
                  continue;
               }

               // Recursively search for subdirectories if necessary
               if (searchOption == SearchOption.AllDirectories) {
                  if (currentContext.SubdirectoriesToProcess == null) {
                     currentContext.SubdirectoriesToProcess = new Stack<string>();
                  }

                  // Subdirectories are pushed on a stack, so they are entered in reverse of
                  // listing order. If the root lists A then B, all of the root's entries come
                  // first, then B's subtree, then A's.
                  currentContext.SubdirectoriesToProcess.Push(Path.Combine(path, tempWin32FileInfo.cFileName));
               }

               win32FileInfo = tempWin32FileInfo;
               // A new scratch buffer keeps the next find call from overwriting the entry that
               // Current now reads.
               tempWin32FileInfo = new Win32FindFileInfo();
            } else {
               // otherwise check if we should go into a subdir and park the original context
               if (searchOption != SearchOption.AllDirectories) {
                  return currentContext.AreItemsLeft;
               }

               if ((currentContext.SubdirectoriesToProcess != null) && (currentContext.SubdirectoriesToProcess.Count > 0)) {
                  // go into the subdir
                  var subDir = currentContext.SubdirectoriesToProcess.Pop();
                  // The parent context, with its remaining queued subdirectories, waits on
                  // contextStack until the child subtree is finished.
                  contextStack.Push(currentContext);

                  path = subDir;
                  if (hndFindFile != null) {
                     hndFindFile.Close();
                     hndFindFile = null;
                  }

                  currentContext = new SearchContext(path);

                  continue;
               }
               if (contextStack.Count > 0) {
                  // Back in the parent, AreItemsLeft is already false, so the next pass goes
                  // straight to its remaining queued subdirectories.
                  currentContext = contextStack.Pop();
                  path = currentContext.Path;

                  if (hndFindFile != null) {
                     hndFindFile.Close();
                     hndFindFile = null;
                  }

                  continue;
               }
            }

            return currentContext.AreItemsLeft;
         }
      }

      public void Reset() {
         if (hndFindFile != null) {
            hndFindFile.Close();
            hndFindFile = null;
         }

         // back to the root folder, as the constructor left it
         while ((contextStack != null) && (contextStack.Count > 0)) {
            // The bottom of the stack is the root context, so popping everything lands on it. A
            // fresh SearchContext then drops any queued subdirectories and restarts the find.
            currentContext = contextStack.Pop();
         }
         path = currentContext.Path;
         currentContext = new SearchContext(path);
      }

      public void Dispose() {
         if (hndFindFile != null) {
            hndFindFile.Dispose();
         }
      }
   }
}
