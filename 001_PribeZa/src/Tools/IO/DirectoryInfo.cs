/*
 * Wraps one directory as a cached snapshot of its Win32 find data, which FindFirstFile reads for
 * the exact path. The properties answer from that snapshot without touching the disk. The
 * Attributes setter and UpdateDirTime write to the disk and then update the snapshot.
 * UpdateDirTime copies another directory's timestamps and attributes onto this one.
 * DirectoryDataStruct is the marshalled record that the native calls fill, with getters that join
 * its split 32-bit halves.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

using PribeZa.Tools;

namespace PribeZa.Tools.IO
{
	public class DirectoryInfo
	{
		#region Internal Constants

		internal const int  ERROR_NO_MORE_FILES	= 18;
		internal const uint FILE_SHARE_READ	= 0x00000001;
		internal const uint FILE_SHARE_WRITE	= 0x00000002;
		internal const uint OPEN_EXISTING	= 3;
		internal const uint FILE_FLAG_BACKUP_SEMANTICS	= 0x02000000;
		internal const uint GENERIC_READ	= 0x80000000;
		internal const uint GENERIC_WRITE	= 0x40000000;
		#endregion

		/// <summary>
		/// Replaced by the constructors and UpdateDirTime; the Attributes setter changes it in
		/// place.
		/// </summary>
		private DirData _dirData;

		#region External Methods

		[DllImport("Kernel32.dll", SetLastError = true)]
		internal static extern Boolean CloseHandle(IntPtr handle);

		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal extern static SafeFindHandle FindFirstFile(string lpFileName, out DirectoryDataStruct dirData);

		[DllImport("Kernel32.dll", SetLastError = true)]
		internal static extern Boolean FindClose(IntPtr handle);

		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern Boolean SetFileAttributes(string lpFileName, UInt32 swFileAttributes);

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern SafeFileHandle CreateFile(string fileName, UInt32 fileAccess, UInt32 fileShare, IntPtr securityAttributes, UInt32 creationDisposition, UInt32 flags, IntPtr template);

		[DllImport("Kernel32.dll", SetLastError = true)]
		internal static extern Boolean SetFileTime(SafeFileHandle handle, out UInt64 creationTime, out UInt64 LastAccessTime, out UInt64 LastWriteTime);

		#endregion

		#region Ctor

		public DirectoryInfo(string path)
		{
			// Check if the path defines a Drive, e.g. "X:\" (this only works for ansi-Paths)
			if ((path.Length == 3) && (path.EndsWith(@"\")))
				_dirData = new DirData(new DirectoryDataStruct(), path);
			else
				_dirData = new DirData(this.GetDirectoryDataStruct(path), path);
		}

		public DirectoryInfo(DirData dirData)
		{
			_dirData = dirData;
		}

		#endregion

		#region Public Properties

		public DirectoryInfo Parent
		{
			get
			{
				string parentName = "";
				if (_dirData.DirectoryName.StartsWith(@"\\"))
				{
					// The two leading separators become two empty parts. With five parts or fewer,
					// no parent is returned, so a folder directly in a share has none, as one
					// directly under a drive.
					string[] netPath = _dirData.DirectoryName.Split(new char[] { '\\' });
					// For \\srv\share\dir the split gives five parts (two empty, srv, share, dir),
					// so the result is null; \\srv\share\dir\sub gives six, and joining the first
					// five yields \\srv\share\dir.
					if (netPath.Length <= 5)
						return null;
					parentName = string.Join("\\", netPath, 0, netPath.Length - 1);
				} else
				{
					// Removes DirFileName.Length + 1 characters from the end: when that is the
					// last segment, C:\a\b gives C:\a, while C:\a gives C:, which at two
					// characters returns null.
					parentName = _dirData.DirectoryName.Substring(0, _dirData.DirectoryName.Length - _dirData.DirFileName.Length - 1);
					if (parentName.Length <= 2)
						return null;
				}
				// The new instance queries the disk, so this throws a Win32Exception if the parent
				// cannot be found.
				return new DirectoryInfo(parentName);
			}
		}
		
		public string FullName
		{
			get { return _dirData.DirectoryName; }
		}

		public string Name
		{
			get { return _dirData.DirFileName; }
		}

		public DateTime CreationTime
		{
			get { return _dirData.CreationTime; }
		}

		public DateTime LastWriteTime
		{
			get { return _dirData.LastWriteTime; }
		}

		public DateTime LastAccessTime
		{
			get { return _dirData.LastAccessTime; }
		}

		public System.IO.FileAttributes Attributes
		{
			get { return _dirData.FileAttributes; }
			set
			{
				// The cached value changes only after SetFileAttributes succeeds; on failure the
				// exception carries the last Win32 error.
				if (!SetFileAttributes(Globals.UnicodePath(_dirData.DirectoryName), (uint)value))
					throw new System.ComponentModel.Win32Exception();
				_dirData.FileAttributes = value;
			}
		}

		public void UpdateDirTime(DirectoryInfo fromDirInfo)
		{
			// only if fromDirInfo file exists
			DirectoryDataStruct fromData = fromDirInfo.GetDirectoryDataStruct(fromDirInfo.FullName);
			// The source times above come fresh from disk, not from its cache;
			// FILE_FLAG_BACKUP_SEMANTICS lets CreateFile open a directory, and GENERIC_WRITE is
			// what SetFileTime needs.
			SafeFileHandle hndFile = CreateFile(Globals.UnicodePath(_dirData.DirectoryName), GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
			if (hndFile.IsInvalid)
				throw new System.ComponentModel.Win32Exception();
			UInt64 creationFileTime = fromData.CreationFileTime;
			UInt64 lastAccessFileTime = fromData.LastAccessFileTime;
			UInt64 lastWriteFileTime = fromData.LastWriteFileTime;
			try
			{
				// The out parameters pass the addresses of the three locals, which already hold
				// the source's raw 64-bit file times.
				if (!SetFileTime(hndFile, out creationFileTime, out lastAccessFileTime, out lastWriteFileTime))
				{
					hndFile.Close();
					throw new System.ComponentModel.Win32Exception();
				}
			} catch (Exception e)
			{
				throw e;
			} finally
			{
				hndFile.Close();
			}
			// Attributes are copied through the setter after the times, and then the snapshot is
			// read again so cached times and attributes match the disk.
			Attributes = fromDirInfo.Attributes;
			_dirData = new DirData(this.GetDirectoryDataStruct(FullName), FullName);
		}

		public DirData DirectoryData
		{
			get { return _dirData; }
		}

		// Returns a DirectoryDataStruct for a specified Directory
		public DirectoryDataStruct GetDirectoryDataStruct(string path)
		{
			SafeFindHandle hndFindFile;
			DirectoryDataStruct dirData;

			dirData = new DirectoryDataStruct();
			// Without a wildcard FindFirstFile matches only the path itself, so one call gives its
			// data and the handle is closed at once.
			hndFindFile = FindFirstFile(Globals.UnicodePath(path), out dirData);
			if (hndFindFile.IsInvalid)
				throw new System.ComponentModel.Win32Exception();
			hndFindFile.Close();

			return dirData;
		}

		/// <summary>
		/// Find handles must be released with FindClose rather than CloseHandle, so they need this
		/// wrapper instead of SafeFileHandle.
		/// </summary>
		sealed internal class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
		{
			internal SafeFindHandle()
				: base(true)
			{
			}

			protected override bool ReleaseHandle()
			{
				return FindClose(handle);
			}
		}
		
		#endregion

		#region Structs

		[Serializable()]
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DirectoryDataStruct
		{
			// is accessed by external method, do not delete
			internal UInt32 Attributes;
			internal UInt32 CreationTimeLow;
			internal UInt32 CreationTimeHigh;
			internal UInt32 LastAccessTimeLow;
			internal UInt32 LastAccessTimeHigh;
			internal UInt32 LastWriteTimeLow;
			internal UInt32 LastWriteTimeHigh;
			internal UInt32 FileSizeHigh;
			internal UInt32 FileSizeLow;
			internal Int32 NumberOfLinks;
			internal Int32 Reserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			internal string FileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			internal string AlternateFileName;

			#region Public Properties

			public System.IO.FileAttributes FileAttributes
			{
				get { return (System.IO.FileAttributes)this.Attributes; }
				set { this.Attributes = (uint)value; }
			}

			public DateTime CreationTime
			{
				// The high half is shifted 32 bits and added to the low half: high 1 and low 5
				// give 4294967301 ticks of 100 ns. FromFileTime converts the result to local time.
				get { return DateTime.FromFileTime(((long)CreationTimeHigh << 32) + CreationTimeLow); }
			}

			public UInt64 CreationFileTime
			{
				// Raw form of the same value, which UpdateDirTime passes unchanged to SetFileTime.
				get { return ((UInt64)CreationTimeHigh << 32) + CreationTimeLow; }
			}

			public DateTime LastAccessTime
			{
				get { return DateTime.FromFileTime(((long)LastAccessTimeHigh << 32) + LastAccessTimeLow); }
			}

			public UInt64 LastAccessFileTime
			{
				get { return ((UInt64)LastAccessTimeHigh << 32) + LastAccessTimeLow; }
			}

			public DateTime LastWriteTime
			{
				get { return DateTime.FromFileTime(((long)LastWriteTimeHigh << 32) + LastWriteTimeLow); }
			}

			public UInt64 LastWriteFileTime
			{
				get { return ((UInt64)LastWriteTimeHigh << 32) + LastWriteTimeLow; }
			}

			public Int64 FileSize
			{
				// The size is split the same way: high 2 and low 0 give 8589934592 bytes.
				get { return ((Int64)FileSizeHigh << 32) + FileSizeLow; }
			}
			#endregion
		}
		#endregion
	}
}
