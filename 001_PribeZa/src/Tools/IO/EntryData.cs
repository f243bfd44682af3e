using System;
using System.IO;

using Microsoft.Win32.SafeHandles;


namespace PribeZa.Tools.IO
{
    /// <summary>
    /// Wrappingklasse um einen Eintrag aus dem Filesystem (egal ob Datei oder Ordner)
    /// </summary>
    public class EntryData
    {
        /// <summary>
        /// Enthält, falls nicht null den übergeordneten Ordner
        /// </summary>
        public EntryData Parent
        {
            // Only set from outside. The constructor ignores its parent argument.
            get; set;
        }

        /// <summary>
        /// Name des Eintrages
        /// </summary>
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Erstellungszeit des Eintrages
        /// </summary>
        public DateTime CreationTime
        {
            get; set;
        }

        /// <summary>
        /// Letzte Schreibzugriff auf Eintrag
        /// </summary>
        public DateTime LastWriteTime
        {
            get; set;
        }

        /// <summary>
        /// Letzter lesender Zugriff auf Eintrag
        /// </summary>
        public DateTime LastAccessTime
        {
            get; set;
        }

        /// <summary>
        /// Attribute des Eintrages
        /// </summary>
        public FileAttributes FileAttributes
        {
            get; set;
        }

        /// <summary>
        /// Dateigröße des Eintrags
        /// </summary>
        public long FileSize
        {
            get; set;
        }

        /// <summary>
        /// Der Konstruktor
        /// </summary>
        /// <param name="directoryData">Daten des Eintrages aus dem Verzeichnis</param>
        /// <param name="name">Name des Eintrages</param>
        /// <param name="parent">Übergeordnetes Verzeichnis</param>
        public EntryData(DirectoryInfo.DirectoryDataStruct directoryData, string name, EntryData parent)
        {
            // The parent parameter is not stored here, so Parent stays null unless a caller sets
            // it.
            this.Name = name;
            this.CreationTime = directoryData.CreationTime;
            this.LastWriteTime = directoryData.LastWriteTime;
            this.LastAccessTime = directoryData.LastAccessTime;
            this.FileAttributes = directoryData.FileAttributes;
            this.FileSize = directoryData.FileSize;
        }

        /// <summary>
        /// Gibt den Ordner des Eintrages aus, zusammengesetzt aus dem übergeordneten Ordner
        /// und dem Namen, falls dieser einen "\" enthält ( z.B. C:\TEST\TEST2)
        /// </summary>
        public string Folder
        {
            // Only names that contain a backslash add to the path. For example, a parent "C:\"
            // with a child named "TEST" still gives "C:\", while a child named "C:\TEST\TEST2" is
            // appended.
            get
            {
                if (this.Parent != null)
                    return this.Parent.Folder + (this.Name.Contains("\\") ? this.Name : "");
                return this.Name;
            }
        }
    }
}
