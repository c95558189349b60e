/*
 * Operations on files and folders: lookups by name, existence checks, enumeration as sequences or
 * arrays, and creating and deleting. The overloads that take a SearchOption choose between the top
 * folder only and recursion. Their optional SearchFilters, null by default, name the attributes to
 * skip.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Shared
{
    public interface IFileSystemHelper {
        IFileSystemData GetFileInfo(string fullName);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        IEnumerable<IFileSystemData> EnumerateFiles(string path);
        IEnumerable<IFileSystemData> EnumerateFiles(string path, string searchPattern);
        IEnumerable<IFileSystemData> EnumerateFiles(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null);
        IFileSystemData[] GetFiles(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null);
        IEnumerable<IFileSystemData> EnumerateDirectories(string path);
        IEnumerable<IFileSystemData> EnumerateDirectories(string path, string searchPattern);
        IEnumerable<IFileSystemData> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null);
        /// <summary>
        /// Unlike the other search methods, this one returns full path strings rather than
        /// IFileSystemData.
        /// </summary>
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null);
        /// <summary>
        /// An attributes value of 0 passes no attributes.
        /// </summary>
        SafeFileHandle CreateFile(string path, FileAttributes attributes = 0);
        bool DeleteFile(string path);
        bool DeleteDirectory(string path);
        FileSystemData CreateDirectory(string path);
        string FindNonExistingFolder(string directory);
    }
}
