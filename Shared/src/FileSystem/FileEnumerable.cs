/*
 * Holds the arguments of a file search and passes them unchanged to a new FileEnumerator each time
 * enumeration starts.
 */
namespace Shared.FileSystem {
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;

   internal class FileEnumerable : IEnumerable<IFileSystemData> {
      private readonly IFileSystemHelper fileSystemHelper;
      private readonly string path;
      private readonly string filter;
      private readonly SearchOption searchOption;
      private readonly SearchFilters searchFilters;

      public FileEnumerable(IFileSystemHelper fileSystemHelper, string path, string filter, SearchOption searchOption, SearchFilters searchFilters) {
         this.fileSystemHelper = fileSystemHelper;
         this.path = path;
         this.filter = filter;
         this.searchOption = searchOption;
         this.searchFilters = searchFilters;
      }

      public IEnumerator<IFileSystemData> GetEnumerator()
      {
         // Nothing is searched here. The search runs only as the returned enumerator is advanced,
         // and each call gets its own enumerator state.
         return new FileEnumerator(fileSystemHelper, path, filter, searchOption, searchFilters);
      }

      IEnumerator IEnumerable.GetEnumerator() {
         // The non-generic path builds the same enumerator type, so both interfaces yield the same
         // results.
         return new FileEnumerator(fileSystemHelper, path, filter, searchOption, searchFilters);
      }
   }
}
