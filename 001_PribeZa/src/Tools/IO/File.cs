using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PribeZa.Tools.IO
{
    /// <summary>
    /// Provides static methods for common file operations
    /// </summary>
    public static class File
    {
        #region Fields
        // Flags used for I/O methods

        internal const uint FILE_SHARE_READ = 1;
        internal const uint FILE_SHARE_WRITE = 2;

        internal const uint OPEN_EXISTING = 3;

        internal const uint COPY_FILE_ALLOW_DECRYPTED_DESTINATION = 8;
        internal const uint COPY_FILE_FAIL_IF_EXISTS = 1;
        internal const uint COPY_FILE_OPEN_SOURCE_FOR_WRITE = 4;
        internal const uint COPY_FILE_RESTARTABLE = 2;
        internal const uint CALLBACK_CHUNK_FINISHED = 0;

        internal const uint CALLBACK_STREAM_SWITCH = 1;

        internal const uint PROGRESS_CONTINUE = 0;
        internal const uint PROGRESS_CANCEL = 1;

        internal const uint PROGRESS_STOP = 2;
        internal const uint PROGRESS_QUIET = 3;
        #endregion
        #region Delegates
        /// <summary>
        /// Represents the method that will be called when a copy progress event is raised
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">A CopyProgressEventArgs that contains information about the progress of the copy operation</param>
        public delegate void CopyProgressEventHandler(object sender, CopyProgressEventArgs e);

        /// <summary>
        /// The signature must match the native progress routine that CopyFileEx calls while it
        /// copies.
        /// </summary>
        private delegate uint CopyProgressRoutine(
           long TotalFileSize,
           long TotalBytesTransferred,
           long StreamSize,
           long StreamBytesTransferred,
           uint dwStreamNumber,
           uint dwCallbackReason,
           IntPtr hSourceFile,
           IntPtr hDestinationFile,
           IntPtr lpData);

        #endregion
        #region SafeHandles
        /// <summary>
        /// Wraps a FindFirstFile handle, released through FindClose. Zero and -1 count as invalid,
        /// so a failed search is never closed.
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
        #endregion
        #region DllImports
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool FindClose(IntPtr handle);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeFindHandle FindFirstFile(string lpFileName,
           out Tools.IO.DirectoryInfo.DirectoryDataStruct dirData);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool DeleteFile(string lpFileName);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool MoveFile(string lpPathName, string lpNewPathName);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CopyFileEx(
           string lpExistingFileName,
           string lpNewFileName,
           CopyProgressRoutine lpProgressRoutine,
           IntPtr lpData,
           bool pbCancel,
           uint dwCopyFlags);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern SafeFileHandle CreateFile(
 string fileName, uint fileAccess, uint fileShare, IntPtr securityAttributes,
 uint creationDisposition, uint flags, IntPtr template);
        #endregion

        /// <summary>
        /// Raised when a file is being copied to track copy progress
        /// </summary>
        public static event CopyProgressEventHandler CopyProgress;

        /// <summary>
        /// Copies an existing file to a new file.
        /// Throws an exception if the destination file exists and overwrite is false.
        /// </summary>
        /// <param name="sourceFileName">The file to copy</param>
        /// <param name="destinationFileName">The name of the destination file</param>
        /// <param name="overwrite">true to overwrite the file if it exists, false otherwise</param>
        public static void Copy(string sourceFileName, string destinationFileName, bool overwrite)
        {
            // The native flag means "fail if exists", the opposite of overwrite. Win32Exception()
            // reads the last Win32 error, which SetLastError keeps.
            if (!CopyFile(Globals.UnicodePath(sourceFileName), Globals.UnicodePath(destinationFileName), !overwrite))
                throw new Win32Exception();
        }

        /// <summary>
        /// Copies a file using the CopyFileEx Win32 function
        /// </summary>
        /// <param name="sourceFile">Copy file from this path</param>
        /// <param name="destinationFile">Copy file to this path</param>
        public static void CopyFile(string sourceFile, string destinationFile)
        {
            // Without COPY_FILE_FAIL_IF_EXISTS an existing destination is overwritten.
            // COPY_FILE_ALLOW_DECRYPTED_DESTINATION lets an encrypted source be copied even where
            // the destination cannot be encrypted.
            bool success = CopyFileEx(                
				Globals.UnicodePath(sourceFile), Globals.UnicodePath(destinationFile),
               new CopyProgressRoutine(File.CopyProgressCallback),
               IntPtr.Zero, false,
               COPY_FILE_ALLOW_DECRYPTED_DESTINATION);
            if (!success)
            {
               // The error is read straight after the call, before another call can replace it.
               // After a cancel it is ERROR_REQUEST_ABORTED and the partial destination is
               // removed.
               int error = Marshal.GetLastWin32Error();
               throw new Win32Exception(error);
            }
        }

        /// <summary>
        /// The callback function for copying files
        /// </summary>
        /// <param name="TotalFileSize">Length, in bytes, of the file for which progress is being reported.</param>
        /// <param name="TotalBytesTransferred">Total number of bytes transferred from the source file to the destination file since the copy operation began.</param>
        /// <param name="StreamSize">Length, in bytes, of the current file stream.</param>
        /// <param name="StreamBytesTransferred">Total number of bytes in the current file stream that have been transferred from the source file to the destination file since the copy operation began.</param>
        /// <param name="dwStreamNumber">Current stream number. This is one when the callback function is called for the first time.</param>
        /// <param name="dwCallbackReason">Reason the callback function was called.</param>
        /// <param name="hSourceFile">Handle to the source file.</param>
        /// <param name="hDestinationFile">Handle to the destination file.</param>
        /// <param name="lpData">Argument passed to the callback function.</param>
        /// <returns></returns>
        public static uint CopyProgressCallback(
            long TotalFileSize,
            long TotalBytesTransferred,
            long StreamSize,
            long StreamBytesTransferred,
            uint dwStreamNumber,
            uint dwCallbackReason,
            IntPtr hSourceFile,
            IntPtr hDestinationFile,
            IntPtr lpData)
        {
        	CopyProgressEventArgs e;
            switch (dwCallbackReason)
            {
                // Raised after each chunk. A handler can show a percentage, e.g. 524288 of 2097152
                // bytes is 25%. Setting Cancel aborts the whole copy.
                case CALLBACK_CHUNK_FINISHED:
                    e = new CopyProgressEventArgs(TotalFileSize, TotalBytesTransferred);
                    InvokeCopyProgress(e);
                    return e.Cancel ? PROGRESS_CANCEL : PROGRESS_CONTINUE;

                // A switch to another stream of the same file needs no event.
                case CALLBACK_STREAM_SWITCH:
                    return PROGRESS_CONTINUE;

                default:
                    return PROGRESS_CONTINUE;
            }
        }

        /// <summary>
        /// Invokes the CopyProgress event
        /// </summary>
        /// <param name="e"></param>
        public static void InvokeCopyProgress(CopyProgressEventArgs e)
        {
            // The event is static, so every subscriber sees the progress of every copy in the
            // process, and sender is always null.
            if (CopyProgress!=null)
                CopyProgress(null, e);
        }

        /// <summary>
        /// Deletes the specified file
        /// </summary>
        /// <param name="fileName"></param>
        public static void Delete(string fileName)
        {
            // DeleteFile fails, and this throws, for a missing or read-only file.
            if (!DeleteFile(Globals.UnicodePath(fileName)))
                throw new Win32Exception();
        }

        /// <summary>
        /// Returns a value indicating if the specified file exists
        /// </summary>
        /// <param name="fileName"></param>
        public static bool Exists(string fileName)
        {
            // Open the existing file without requesting any access rights; failure means it is treated as missing.
            SafeFileHandle hFile = CreateFile(Globals.UnicodePath(fileName), 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero,
                OPEN_EXISTING, 0, IntPtr.Zero);
            // A directory also gives false, since CreateFile opens a directory only with
            // FILE_FLAG_BACKUP_SEMANTICS and the flags passed are 0.
            if (hFile.IsInvalid)
                return false;
            else
            {
                // Closed at once so the check leaves no handle open on the file.
                hFile.Close();
                return true;
            }
         }

        /// <summary>
        /// Renames/moves the specified file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="targetName"></param>
        public static void Move(string fileName, string targetName)
        {
            // MoveFile fails if the target exists. Between volumes it copies the file and then
            // deletes the source.
            if (!MoveFile(Globals.UnicodePath(fileName), Globals.UnicodePath(targetName)))
                throw new Win32Exception();
        }
        #region Event args
        /// <summary>
        /// Provides data for the CopyProgress event
        /// </summary>
        public class CopyProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Constructs a new instance of the CopyProgressEventArgs class
            /// </summary>
            public CopyProgressEventArgs(long totalFileSize, long totalBytesTransferred)
            {
                TotalFileSize = totalFileSize;
                TotalBytesTransferred = totalBytesTransferred;
                // Each chunk gets fresh args, so Cancel has to be set during that chunk's event.
                Cancel = false;
            }

            /// <summary>
            /// Gets the total size, in bytes, of the file being copied
            /// </summary>
            public long TotalFileSize {get; set;}

            /// <summary>
            /// Gets the total number of bytes that have been copied so far.
            /// </summary>
            public long TotalBytesTransferred {get; set;}

            /// <summary>
            /// Gets or sets a value indicating whether the copy operation should be cancelled.
            /// Defaults to false.
            /// </summary>
            public bool Cancel { get; set; }
        }
        #endregion
    }
}
