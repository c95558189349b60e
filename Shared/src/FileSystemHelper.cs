using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Shared.FileSystem;

namespace Shared
{
    /// <summary>
    /// Wraps the native file calls. Every path over 250 characters gets the long path prefix before
    /// it reaches Windows.
    /// </summary>
    public class FileSystemHelper : IFileSystemHelper {
        /// <summary>
        /// Paths starting with this are passed through as they are.
        /// </summary>
        private const string LONG_NAME_PREFIX = @"\\?\";

        /// <summary>
        /// creates a new FileSystemEventArgs
        /// </summary>
        public static FileSystemEventArgs GetFolderEventArgs(WatcherChangeTypes type, string folder) {
            // GetDirectoryName gives null for a root. "C:\a\b" gives directory "C:\a" and name
            // "b", while "C:\" gives directory "C:\" and an empty name.
            var directory = (Path.GetDirectoryName(folder) ?? Path.GetPathRoot(folder));
            var filename = Path.GetFileName(folder);
            return new FileSystemEventArgs(type, directory, filename);
        }

        /// <summary>
        /// Returns the file info for the specified file.
        /// </summary>
        /// <param name="fullName">The file to get the info about</param>
        /// <returns>The info on the file</returns>
        public IFileSystemData GetFileInfo(string fullName) {
            return new FileSystemData(fullName);
        }

        /// <summary>
        /// Returns whether the specified file exists
        /// </summary>
        /// <param name="path">The file to check which must be an existing file</param>
        /// <returns>Whether the file exists</returns>
        public bool FileExists(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }

            var fad = new WIN32_FILE_ATTRIBUTE_DATA();
            var longPath = MakeLongFilename(path);
            var returnValue = NativeMethods.GetFileAttributesEx(longPath, (int) GetFileExInfoLevels.Standard, ref fad);

            // A failed call leaves the zeroed data, so a missing path reports false rather than
            // throwing. Directories also report false.
            return ((returnValue) && (fad.dwFileAttributes != -1) && ((fad.dwFileAttributes & (int) FileAttributes.Directory) == 0));
        }

        /// <summary>
        /// Returns whether the specified directory exists
        /// </summary>
        /// <param name="path">The directory to check which must be an existing directory</param>
        /// <returns>Whether the directory exists</returns>
        public bool DirectoryExists(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }

            var fad = new WIN32_FILE_ATTRIBUTE_DATA();
            var longPath = MakeLongFilename(path);
            var returnValue = NativeMethods.GetFileAttributesEx(longPath, (int)GetFileExInfoLevels.Standard, ref fad);

            // A failed call leaves the zeroed data, so a missing path reports false rather than
            // throwing. Plain files also report false.
            return ((returnValue) && (fad.dwFileAttributes != -1) && ((fad.dwFileAttributes & (int)FileAttributes.Directory) != 0));
        }

        /// <summary>
        /// Returns an enumerable collection of file information in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <returns>The file paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateFiles(string path) {
            return EnumerateFiles(path, "*");
        }

        /// <summary>
        /// Returns an enumerable collection of file information in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <returns>The file paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateFiles(string path, string searchPattern) {
            return EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file information in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <param name="searchOption">whether to search recursively</param>
        /// <returns>The file paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateFiles(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null) {
            // This is not an iterator method, so bad arguments throw here rather than at the first
            // MoveNext.
            if (path == null) {
                throw new ArgumentNullException("path");
            }

            if (searchPattern == null) {
                throw new ArgumentNullException("searchPattern");
            }

            if ((searchOption != SearchOption.TopDirectoryOnly) && (searchOption != SearchOption.AllDirectories)) {
                throw new ArgumentOutOfRangeException("searchOption");
            }

            return new FileEnumerable(this, path, searchPattern, searchOption, searchFilters);
        }

        /// <summary>
        /// Returns an array of file information in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <param name="searchOption">whether to search recursively</param>
        /// <returns>The file paths that match</returns>
        public IFileSystemData[] GetFiles(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null) {
            var enumerable = EnumerateFiles(path, searchPattern, searchOption, searchFilters);
            return enumerable.ToArray();
        }

        /// <summary>
        /// Returns an enumerable collection of directory information in a specified path.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <returns>The directory paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateDirectories(string path) {
            return EnumerateDirectories(path, "*");
        }

        /// <summary>
        /// Returns an enumerable collection of the directories in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <returns>The directory paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateDirectories(string path, string searchPattern) {
            return EnumerateDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of the directories in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <param name="searchOption">whether to search recursively</param>
        /// <returns>The directory paths that match</returns>
        public IEnumerable<IFileSystemData> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null) {
            if (path == null) {
                throw new ArgumentNullException("path");
            }

            if (searchPattern == null) {
                throw new ArgumentNullException("searchPattern");
            }

            if (searchOption != SearchOption.TopDirectoryOnly && searchOption != SearchOption.AllDirectories) {
                throw new ArgumentOutOfRangeException("searchOption");
            }

            // The prefix is added before enumerating, so for roots over 250 characters every
            // returned FullName keeps it.
            var fullPath = MakeLongFilename(path);
            return new DirectoryEnumerable(this, fullPath, searchPattern, searchOption, searchFilters);
        }

        /// <summary>
        /// Returns an array of directories in a specified directory.
        /// </summary>
        /// <param name="path">The directory to search</param>
        /// <param name="searchPattern">the filter used to select the files</param>
        /// <param name="searchOption">whether to search recursively</param>
        /// <returns>The directory paths that match</returns>
        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption, SearchFilters searchFilters = null) {
            var enumerable = EnumerateDirectories(path, searchPattern, searchOption, searchFilters);
            var directories = new List<IFileSystemData>(enumerable);
            // The list is filled fully first, so all find handles are closed before the names are
            // returned.
            return directories.Select(i => i.FullName).ToArray();
        }

        /// <summary>
        /// Creates a file.
        /// </summary>
        /// <param name="path">The path of the file to create</param>
        /// <param name="attributes">The attributes with which to create the file</param>
        /// <returns>The file handle</returns>
        public SafeFileHandle CreateFile(string path, FileAttributes attributes = 0) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }

            var longPath = MakeLongFilename(path);
            // FileMode.Create truncates an existing file, and FileShare.None gives exclusive
            // access. On failure an exception is thrown instead of returning the invalid handle.
            // The caller owns the returned handle and must dispose it.
            var handle = NativeMethods.CreateFile(longPath, FileAccess.Write, FileShare.None, IntPtr.Zero, FileMode.Create, attributes, IntPtr.Zero);
            if (handle.IsInvalid) {
                var result = Marshal.GetHRForLastWin32Error();
                Marshal.ThrowExceptionForHR(result);
            }

            return handle;
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="path">The path of the file to delete</param>
        /// <returns>Whether deletion was succcessful</returns>
        public bool DeleteFile(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }

            var result = NativeMethods.DeleteFileW(MakeLongFilename(path));
            if (!result) {
                Marshal.GetLastWin32Error();
            }

            return result;
        }

        /// <summary>
        /// Deletes a directory.
        /// </summary>
        /// <param name="path">The path of the folder to delete</param>
        /// <returns>Whether deletion was succcessful</returns>
        public bool DeleteDirectory(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }
                
            var fullPath = MakeLongFilename(path);
                
            // Subdirectories are emptied and removed first, then files, because RemoveDirectory
            // only removes an empty directory.
            using (var directoryEnumerator = new DirectoryEnumerable(this, fullPath, "*", SearchOption.TopDirectoryOnly, null).GetEnumerator()) {
                while (directoryEnumerator.MoveNext()) {
                    var directory = directoryEnumerator.Current;
                    // Stops at the first failure. Whatever was already deleted stays deleted, and
                    // false is returned.
                    if (!DeleteDirectory(directory.FullName)) {
                        return false;
                    }
                }
            }
                
            // The directory enumerator has been disposed by now, so only one find handle is open
            // while files are deleted.
            using (var fileEnumerator = new FileEnumerable(this, fullPath, "*", SearchOption.TopDirectoryOnly, null).GetEnumerator()) {
                while (fileEnumerator.MoveNext()) {
                    var file = fileEnumerator.Current;
                    if (!DeleteFile(file.FullName)) {
                        return false;
                    }
                }
            }
                
            // Both using blocks have closed their find handles before this point.
            if (!NativeMethods.RemoveDirectory(fullPath)) {
                Marshal.GetLastWin32Error();
                return false;
            }
            return true;

        }

        /// <summary>
        /// Creates the directory and any directories in between.
        /// </summary>
        /// <param name="path">The path of the directory to create</param>
        /// <returns>The FileSystemData of the directory</returns>
        public FileSystemData CreateDirectory(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException("Path cannot be an empty string.");
            }

            var firstFolderIndex = 1;
            // Both separators are accepted and empty parts are dropped. "C:\a\\b/" splits into
            // ["C:", "a", "b"].
            var folders = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var currentPath = folders[0];

            // UNC: server and share cannot be created, so creation starts at the third part.
            // "\\srv\share\x" starts from "\\srv\share" and creates "x". With fewer than three
            // parts there is nothing to create.
            if (path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)) {
                if (folders.Length < 3) {
                    throw new ArgumentException("Invalid path specified: " + path);
                }
                currentPath = @"\\" + currentPath + Path.DirectorySeparatorChar + folders[1];
                firstFolderIndex = 2;
            }
            
            // A drive part like "C:" becomes "C:\", so that Combine makes "C:\a" rather than the
            // drive-relative "C:a". "C:" alone has nothing to create.
            if (currentPath.Contains(":")) {
                if (folders.Length < 2) {
                    throw new ArgumentException("Invalid path specified: " + path);
                }
                currentPath = currentPath + Path.DirectorySeparatorChar;
            } else if (firstFolderIndex == 1) {
                // a relative path, or one rooted without a drive letter: its first folder may not exist either
                currentPath = Path.GetPathRoot(path);
                firstFolderIndex = 0;
            }
                
            // Each level is created in turn. "C:\a\b" checks or creates "C:\a", then "C:\a\b".
            for (var i = firstFolderIndex; i < folders.Length; i++) {
                currentPath = Path.Combine(currentPath, folders[i]);
                var longPath = MakeLongFilename(currentPath);
                // Levels that already exist are skipped, so calling this on an existing path
                // succeeds.
                if (!DirectoryExists(currentPath) && !NativeMethods.CreateDirectory(longPath, IntPtr.Zero)) {
                    var result = Marshal.GetLastWin32Error();
                    throw new IOException("Could not create directory", result);
                }
            }
                
            // Returns the path as the caller passed it, not the one built in the loop.
            return new FileSystemData(path);

        }

        /// <summary>
        /// Finds a path that doesn't exist
        /// </summary>
        /// <param name="directory">The base path to use</param>
        /// <returns>The first available directory</returns>
        public string FindNonExistingFolder(string directory) {
            if (string.IsNullOrEmpty(directory)) {
                throw new ArgumentNullException("directory");
            }

            // Relative paths have no root and give null.
            var pathRoot = Path.GetPathRoot(directory);
            if (string.IsNullOrEmpty(pathRoot)) {
                return null;
            }

            if (!DirectoryExists(pathRoot)) {
                return pathRoot;
            }
                
            var builder = new StringBuilder(pathRoot, directory.Length);
            // Splits on the platform separator only, so '/' stays inside a folder name here.
            var folders = directory.Substring(pathRoot.Length).Split(new[] { Path.DirectorySeparatorChar });
                
            foreach (var folder in folders) {
                builder.Append(folder);

                var candidate = builder.ToString();
                // Returns the shortest missing prefix. For "C:\a\b\c", with "C:\a" present and
                // "C:\a\b" missing, the result is "C:\a\b".
                if (!DirectoryExists(candidate)) {
                    return candidate;
                }
                builder.Append(Path.DirectorySeparatorChar);
            }
                
            // Every level exists.
            return null;
        }

        /// <summary>
        /// Makes the filename usable for long filenames if necessary
        /// </summary>
        /// <param name="fullPath">The path of the file to check</param>
        /// <returns>The updated path</returns>
        internal static string MakeLongFilename(string fullPath) {
            // Only paths longer than 250 characters that lack the prefix are changed. Shorter
            // paths come back exactly as given.
            if ((fullPath.Length > 250) && !fullPath.StartsWith(LONG_NAME_PREFIX, StringComparison.Ordinal)) {
                if (fullPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)) {
                    // UNC paths take the UNC form, so "\\srv\share\x..." becomes
                    // "\\?\UNC\srv\share\x...".
                    return (@"\\?\UNC\" + fullPath.Substring(2));
                }
                return (LONG_NAME_PREFIX + fullPath);
            }

            return fullPath;
        }
    }
}
