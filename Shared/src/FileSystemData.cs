using System.IO;
using Shared.FileSystem;

namespace Shared
{
    public interface IFileSystemData {
        string FullName { get; }
    }

    public class FileSystemData : IFileSystemData {
        /// <summary>
        /// The data of the file or directory at the given path
        /// </summary>
        public FileSystemData(string fullName) {
            // The name is stored exactly as given. It is not normalized or checked against the
            // disk.
            FullName = fullName;
        }

        /// <summary>
        /// The data of an entry that FindFirstFile/FindNextFile found in the given directory
        /// </summary>
        internal FileSystemData(string path, Win32FindFileInfo win32FileInfo) {
            // Joined to the directory being listed. If that directory carries the \\?\ prefix, so
            // does FullName.
            FullName = Path.Combine(path, win32FileInfo.cFileName);
        }

        public string FullName { get; private set; }
    }

    /// <summary>
    /// Filters applied to the files and directories that are enumerated
    /// </summary>
    public class SearchFilters {
        /// <summary>
        /// Files and directories having any of these attributes are skipped
        /// </summary>
        public FileAttributes ExcludedAttributes { get; set; }
    }
}
