/*
 * Holds the name, times, attributes and size of one file-system entry. The values are copied from
 * a find-data structure, and the full path it was found under is stored with them. The name-only
 * properties take the last segment of that path.
 */
using System;

namespace PribeZa.Tools.IO
{
    public class DirData
    {
        public string DirectoryName { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public System.IO.FileAttributes FileAttributes { get; set; }

        public long FileSize { get; set; }

        public DirData(DirectoryInfo.DirectoryDataStruct directoryData, string fullName)
        {
            DirectoryName = fullName;

            CreationTime = directoryData.CreationTime;
            LastWriteTime = directoryData.LastWriteTime;
            LastAccessTime = directoryData.LastAccessTime;
            FileAttributes = directoryData.FileAttributes;

            FileSize = directoryData.FileSize;
        }

        public string DirFileName
        {
            get
            {
                // A trailing backslash is cut from the result, and the last character is dropped
                // before searching so that backslash is never the one found. For C:\a\b\ the last
                // separator before the final character is at index 4, which gives b. C:\a\b also
                // gives b.
                int fin = DirectoryName.EndsWith("\\") ? 1 : 0;
                int startIndex = DirectoryName.Substring(0, DirectoryName.Length - 1).LastIndexOf("\\");
                return DirectoryName.Substring(startIndex + 1, DirectoryName.Length - startIndex - 1 - fin);
            }
        }

        public string FileName
        {
            get
            {
                return DirFileName;
            }
        }

        public String FullName
        {
            get
            {
                return DirectoryName;
            }
        }
    }
}
