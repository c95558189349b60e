namespace Shared.FileSystem {
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;

   internal class DirectoryEnumerable : IEnumerable<IFileSystemData> {
      private readonly IFileSystemHelper fileSystemHelper;
      private readonly string path;
      private readonly string filter;
      private readonly SearchOption searchOption;

      public DirectoryEnumerable(IFileSystemHelper fileSystemHelper, string path, string filter, SearchOption searchOption) {
         this.fileSystemHelper = fileSystemHelper;
         this.path = path;
         this.filter = filter;
         this.searchOption = searchOption;
      }

      public IEnumerator<IFileSystemData> GetEnumerator()
      {
         return new DirectoryEnumerator(fileSystemHelper, path, filter, searchOption);
      }

      IEnumerator IEnumerable.GetEnumerator() {
         return new DirectoryEnumerator(fileSystemHelper, path, filter, searchOption);
      }
   }
}
