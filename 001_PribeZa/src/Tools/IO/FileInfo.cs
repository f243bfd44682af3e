/*
 * Describes one file through a cached DirData built from a Win32 find call. It also writes back to
 * the file system through kernel32: it sets attributes, copies another file's three timestamps and
 * attributes onto this file, and creates hard links. Property reads come from the cache, so they
 * show the file as it was when last queried. UpdateFileTimes queries the file again afterwards so
 * the cache matches the disk. Each path goes through Globals.UnicodePath before every native call.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace PribeZa.Tools.IO
{
    public class FileInfo
    {
        #region API Calls

        /// <summary>
        /// Win32 access, share and open-mode flags for CreateFile, and the error code a find loop
        /// ends on.
        /// </summary>
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_WRITE_ATTRIBUTES = 0x00000100;
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;
        internal const uint OPEN_EXISTING = 3;
        internal const int ERROR_NO_MORE_FILES = 18;

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Owns a handle returned by FindFirstFile. Closing or disposing it calls FindClose. A
        /// value of zero or -1 counts as invalid, so a failed search is never closed.
        /// </summary>
        internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeFindHandle()
                : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return FindClose(this.handle);
            }
        }
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeFindHandle FindFirstFile(string lpFileName, out DirectoryInfo.DirectoryDataStruct dirData);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool FindClose(IntPtr handle);

        [DllImport("Kernel32.dll", EntryPoint = "SetFileAttributesW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetFileAttributes(string lpFileName, uint swFileAttributes);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(
            string fileName, // file name 
            uint fileAccess, // access mode 
            uint fileShare, // share mode   
            IntPtr securityAttributes, // SD 
            uint creationDisposition, // how to create 
            uint flags, // file attributes 
            IntPtr template // handle to template file 
        );

        /// <summary>
        /// Each time is passed by reference as a 64-bit FILETIME value. This is why the caller
        /// copies the values into local variables first: out arguments must be assignable
        /// variables.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetFileTime(SafeFileHandle handle, out ulong creationTime, out ulong LastAccessTime, out ulong LastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);
        
        #endregion


        /// <summary>
        /// Cached entry data. UpdateFileTimes replaces it as a whole, and setting Attributes
        /// patches it in place.
        /// </summary>
        private DirData _fileData;

        /// <summary>
        /// Reads the find data for one path with FindFirstFile and closes the search at once, so
        /// only the first match is used. A failed call throws a Win32Exception carrying the last
        /// Win32 error.
        /// </summary>
        public DirectoryInfo.DirectoryDataStruct FileDataStruct(string fileName)
        {
            SafeFindHandle hFind;
            DirectoryInfo.DirectoryDataStruct directoryData;

            hFind = FindFirstFile(Globals.UnicodePath(fileName), out directoryData);

            if (hFind.IsInvalid == true)
            {
                throw new Win32Exception();
            }

            hFind.Close();

            return directoryData;
        }

        public FileInfo(string fileName)
        {
            _fileData = new DirData(FileDataStruct(fileName), fileName);
        }

        /// <summary>
        /// Wraps data that was already read, without touching the disk, so the values are only as
        /// current as the DirData passed in.
        /// </summary>
        public FileInfo(DirData fileData)
        {
            _fileData = fileData;
        }

        public string FullName
        {
            get
            {
                return _fileData.FullName;
            }
        }

        public string Name
        {
            get
            {
                return _fileData.FileName;
            }
        }
        public string DirectoryName
        {
            get
            {
                // Everything before the last backslash, so C:\a\b.txt gives C:\a. A path with no
                // backslash makes the Substring call throw.
                return FullName.Substring(0, FullName.LastIndexOf("\\"));
            }
        }
        public DateTime CreationTime
        {
            get
            {
                return _fileData.CreationTime;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return _fileData.LastWriteTime;
            }
        }

        public DateTime LastAccessTime
        {
            get
            {
                return _fileData.LastAccessTime;
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                return _fileData.FileAttributes;
            }
            // The cached value is set only once the OS call has applied it.
            set
            {
                if (SetFileAttributes(Globals.UnicodePath(FullName), (uint)value) == false)
                    throw new Win32Exception();
                _fileData.FileAttributes = value;
            }
        }

        public long Length
        {
            get
            {
                return _fileData.FileSize;
            }
        }

        public DirectoryInfo Directory
        {
            get
            {
                // Removes the file name and its separator from the full path. For C:\a\b.txt this
                // keeps 10 - 5 - 1 = 4 characters, giving C:\a.
                return new DirectoryInfo(FullName.Substring(0, FullName.Length - _fileData.FileName.Length - 1));
            }
        }

        public void UpdateFileTimes(FileInfo fromFileInfo)
        {
            // Get DateTimes from fromFileInfo (better than updating DateTimes one at a time)
            DirectoryInfo.DirectoryDataStruct directoryData = fromFileInfo.FileDataStruct(fromFileInfo.FullName);

            // Open file where DateTimes will also be updated; writing the attributes and times
            // alone is also allowed on a read-only file
            SafeFileHandle fileHandle = CreateFile(Globals.UnicodePath(FullName), FILE_WRITE_ATTRIBUTES, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

            if (fileHandle.IsInvalid == true)
            {
                throw new Win32Exception();
            }
            // The source times are taken in FILETIME form from the find data, so they are written
            // back without conversion.
            ulong creationTime = directoryData.CreationFileTime;
            ulong LastAccessFileTime = directoryData.LastAccessFileTime;
            ulong LastWriteFileTime = directoryData.LastWriteFileTime;


            try
            {
                if (SetFileTime(fileHandle, out creationTime, out LastAccessFileTime, out LastWriteFileTime) == false)
                {
                    fileHandle.Close();
                    throw new Win32Exception();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The handle is released here whether the time update succeeded or threw.
                fileHandle.Close();
            }

            // Update the file attributes
            Attributes = fromFileInfo.Attributes;

            // Refresh the cached properties
            _fileData = new DirData(FileDataStruct(FullName), FullName);
        }
        public DirData FileData
        {
            get
            {
                return _fileData;
            }
        }

        /// <summary>
        /// Makes name a second directory entry for this file's data. CreateHardLink takes the new
        /// name first and the existing file second, and any failure throws a Win32Exception.
        /// </summary>
        public void CreateHardlinkToName(string name)
        {
            if (!CreateHardLink(Globals.UnicodePath(name), Globals.UnicodePath(this.FullName), IntPtr.Zero))
            {
                throw new Win32Exception();
            };
        }
        
    }
}
