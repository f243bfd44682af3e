using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using PribeZa.Tools;

namespace PribeZa.Tools.IO
{
    static class Directory
    {

        #region Internal Constants

        internal const UInt32 FILE_SHARE_READ	= 1;
        internal const UInt32 FILE_SHARE_WRITE	= 2;
        internal const UInt32 OPEN_EXISTING	= 3;
        internal const UInt32 FILE_FLAG_BACKUP_SEMANTICS	= 0x02000000;
        internal const UInt32 GENERIC_READ	= 0x80000000;
        internal const UInt32 GENERIC_WRITE	= 0x40000000;
        internal const int  ERROR_NO_MORE_FILES	= 18;
		#endregion
		
        #region External Methods

        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        internal extern static SafeFindHandle FindFirstFile(string lpFileName, out DirectoryInfo.DirectoryDataStruct dirData);

        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        internal extern static Boolean FindNextFile(SafeFindHandle hndFindFile, out DirectoryInfo.DirectoryDataStruct dirData);

        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern Boolean FindClose(IntPtr handle);

        [DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        internal static extern bool RemoveDirectory(string lpPathName);

        [DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        internal static extern bool MoveFile(string lpPathName, string lpNewPathName);

        [DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        internal static extern SafeFileHandle CreateFile(string fileName, UInt32 fileAccess, UInt32 fileShare, IntPtr securityAttributes, UInt32 creationDisposition, UInt32 flags, IntPtr template);

		#endregion
		
		#region Public Methods
		
		// Returns an array with the full path for all subdirectories, empty set if none exists
		public static string[] GetDirectories(string path)
        {
            return GetEntries(path, true);
        }
        
		// Returns an array with the full path for all contained files, empty set if none exists
		public static string[] GetFiles(string path)
        {
            return GetEntries(path, false);
        }

		// Returns true if a path exists
		public static bool Exists(string path)
		{
			SafeFileHandle hFile;
			// A trailing backslash is trimmed before opening. Access 0 only queries the object,
			// and FILE_FLAG_BACKUP_SEMANTICS lets a directory be opened. Any open failure,
			// including access denied, returns false, and an existing file also returns true.
			hFile = CreateFile(Globals.UnicodePath(path.Substring(0,path.Length - (path.EndsWith(@"\") ? 1 : 0))), 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, Directory.FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
			if (hFile.IsInvalid)
				return false;
			hFile.Close();
			return true;
		}

		/// <summary>
		/// RemoveDirectory fails on a read-only folder, so that flag is cleared first. The folder
		/// must already be empty, or a Win32Exception is thrown.
		/// </summary>
		public static void Delete(string path)
		{
		  DirectoryInfo d = new DirectoryInfo(path);
		  
          // remove readonly attribute
          if ((d.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
              d.Attributes = d.Attributes ^ System.IO.FileAttributes.ReadOnly;
		  
		  if (!RemoveDirectory(Globals.UnicodePath(path)))
			  throw new System.ComponentModel.Win32Exception();
		}
		
        // Delete from HD
        public static void Delete(string path, bool recursive)
        {

            if (!recursive)
            {
                Delete(path);
                return;
            }

            // Both listings are taken before anything is deleted. Files go first, then subfolders
            // depth-first, and the folder itself last, because RemoveDirectory only removes empty
            // folders. Reparse-point folders, such as junctions, are not in the list and are not
            // descended into: RemoveDirectory removes the link itself, not what it points to.
            List<DirectoryInfo> dirs = GetDirectoryInfos(path);
            List<FileInfo> files = GetFileInfos(path);

            // delete files
            foreach (FileInfo f in files)
            {
                // remove readonly attribute
                if ((f.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    f.Attributes = f.Attributes ^ System.IO.FileAttributes.ReadOnly;
                File.Delete(f.FullName);
            }

            //delete dirs
            foreach (DirectoryInfo d in dirs)
                Delete(d.FullName, true);
            foreach (DirData link in GetEntriesInfos(path, true, true))
                Delete(link.FullName);

            // remove dir
            Delete(path);
        }

        // Create a directory
        public static void CreateDirectory(string path)
        {
            // Throws if the folder already exists or its parent is missing. Parents are not
            // created.
            if (!CreateDirectory(Globals.UnicodePath(path), IntPtr.Zero))
				throw new System.ComponentModel.Win32Exception();
        }

        // Moves a directory
        public static void Move(string path, string target)
        {
            // MoveFile can move a folder only within the same volume.
            if (!MoveFile(Globals.UnicodePath(path), Globals.UnicodePath(target)))
            throw new System.ComponentModel.Win32Exception();
        }
		
        // Returns a string array with the directories or files
        private static string[] GetEntries(string path, bool directoriesOnly)
        {

            DirectoryInfo.DirectoryDataStruct dirData;
            SafeFindHandle hndFindFile;
            System.Collections.Generic.List<string> lstItem = new System.Collections.Generic.List<string>();
            int entryCnt;

            // Fix: Find-Next doesn't work on drives len == 3, e.g. X:\  -> Now use real GetFiles Call for these roots
            try
            {
                // Length 3 with ":\" at index 1 matches only a bare drive root such as "X:\".
                if ((path.Length == 3) && (path.IndexOf(@":\") == 1))
                {
                    if (directoriesOnly)
                        return System.IO.Directory.GetDirectories(path);
                    else
                        return System.IO.Directory.GetFiles(path);
                }
            } catch (Exception ex)
            {
                throw ex;
            }

            // Appends "*" or "\*" so the search lists the folder's contents; for example,
            // "C:\data" searches "C:\data\*". A missing folder throws. An existing folder returns
            // at least "." and "..", so an empty one gives an empty array rather than an error.
            hndFindFile = FindFirstFile(Globals.UnicodePath(path) + (path.LastIndexOf(@"\") == path.Length - 1 ? "*" : @"\*"), out dirData);
            if (hndFindFile.IsInvalid)
                throw new System.ComponentModel.Win32Exception();

            try
            {
                // loop through entries
                do
                {
                    if (dirData.FileName != "." && dirData.FileName != "..")
                    {
                        if (directoriesOnly)
                        {
                            // Directories that are reparse points, such as junctions, are left
                            // out, so recursive walks built on this list do not follow them.
                            if (((dirData.FileAttributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory) && ((dirData.FileAttributes & System.IO.FileAttributes.ReparsePoint) == 0))
                                lstItem.Add(path + (path.EndsWith(@"\") ? "" : @"\") + dirData.FileName);
                        }
                        else
                        {
                            // Every entry without the Directory bit counts as a file, including
                            // reparse-point files.
                            if ((dirData.FileAttributes & System.IO.FileAttributes.Directory) == 0)
                                lstItem.Add(path + (path.EndsWith(@"\") ? "" : @"\") + dirData.FileName);
                        }
                    }
                }
                while (FindNextFile(hndFindFile, out dirData));

                // error quit if not all entries processed
                entryCnt = Marshal.GetLastWin32Error();
                // GetLastWin32Error must be read right after FindNextFile returns false, because
                // any native call in between would overwrite it. Only ERROR_NO_MORE_FILES marks a
                // complete listing.
                if (entryCnt != ERROR_NO_MORE_FILES)
                    throw new System.ComponentModel.Win32Exception(entryCnt);
            }
            finally
            {
                hndFindFile.Close();
            }

            //return
            return lstItem.ToArray();
        }
        
		#endregion
		
        #region Private Methods

        // Returns a List of type DirData with all containing directories or files of a path;
        // with reparsePoints, the reparse-point directories instead of the other directories
        private static System.Collections.Generic.List<DirData> GetEntriesInfos(string path, bool directoriesOnly, bool reparsePoints = false)
        {
            DirectoryInfo.DirectoryDataStruct dirData;
            SafeFindHandle hndFindFile;
            System.Collections.Generic.List<DirData> lstItem = new System.Collections.Generic.List<DirData>();

            // Uses the same search and filtering as GetEntries but keeps each entry's find data,
            // so no second lookup is needed per item.
            hndFindFile = FindFirstFile(Globals.UnicodePath(path) + (path.EndsWith(@"\") ? "*" : @"\*"), out dirData);
            if (hndFindFile.IsInvalid)
                throw new System.ComponentModel.Win32Exception();
                
            try
            {
                // loop through entries
                do
                {
                    if (dirData.FileName != "." && dirData.FileName != "..")
                    {
                        if (directoriesOnly)
                        {
                            if (((dirData.FileAttributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory) && (((dirData.FileAttributes & System.IO.FileAttributes.ReparsePoint) == 0) != reparsePoints))
                                lstItem.Add(new DirData(dirData, path + (path.EndsWith(@"\") ? "" : @"\") + dirData.FileName));
                        }
                        else
                        {
                            if ((dirData.FileAttributes & System.IO.FileAttributes.Directory) == 0)
                                lstItem.Add(new DirData(dirData, path + (path.EndsWith(@"\") ? "" : @"\") + dirData.FileName));
                        }
                    }
                }
                while (FindNextFile(hndFindFile, out dirData));

                // error quit if not all entries processed
                int entryCnt = Marshal.GetLastWin32Error();
                if (entryCnt != ERROR_NO_MORE_FILES)
                    throw new System.ComponentModel.Win32Exception(entryCnt);
            }
            finally
            {
                hndFindFile.Close();
            }

            //return
            return lstItem;
        }

		// Returns a List of type DirectoryInfo with all directories of the path
		public static System.Collections.Generic.List<DirectoryInfo> GetDirectoryInfos(string path)
		{
		    // Wraps the find data already read, without touching the disk again.
		    System.Collections.Generic.List<DirData> dirList = GetEntriesInfos(path, true);
		    System.Collections.Generic.List<DirectoryInfo> lstItem = new System.Collections.Generic.List<DirectoryInfo>();
		    foreach (DirData d in dirList)
		        lstItem.Add(new DirectoryInfo(d));
		    //return
		    return lstItem;
		}

        // Returns a List of type FileInfo with all contained files of a path
        public static System.Collections.Generic.List<FileInfo> GetFileInfos(string path)
        {
            System.Collections.Generic.List<DirData> fileList = GetEntriesInfos(path, false);
            System.Collections.Generic.List<FileInfo> lstItem = new System.Collections.Generic.List<FileInfo>();
            foreach (DirData d in fileList)
                lstItem.Add(new FileInfo(d));
            //return
            return lstItem;
        }
        
        /// <summary>
        /// The Close calls in the finally blocks release this handle even when listing throws.
        /// </summary>
        sealed internal class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeFindHandle() : base(true)
            {
            }
        
            protected override bool ReleaseHandle()
            {
                 return FindClose(handle);
            }
        }
        #endregion
    }
}
