/*
 * Indexes an existing backup target folder into sorted lists of directories and files. Keys are
 * lowercase paths below the scanned base, so they take the same form as the source side's relative
 * paths. The normal constructor first makes sure the Current, F and D subfolders exist, then scans
 * below Current. The onlyScan variant scans the given folder itself.
 */
using System;
using System.Collections.Generic;

using PribeZa.Tools.IO;

namespace PribeZa.Tools
{

    public class TargetInfo
    {
        private string _targetFolder;
        private int _startIndex;
        private int _indexMoveRight;

        private BackupTask _backupTask;

        public SortedList<String, DirectoryInfo> Directories { get; set; }
        public SortedList<String, FileInfo> Files { get; set; }

        public TargetInfo(string folder, BackupTask backupTask)
        {
            Init(folder, backupTask);
            Scan();
        }

        public TargetInfo(string folder, Boolean onlyScan, BackupTask backupTask)
        {
            Init(folder, backupTask);
            _indexMoveRight = 0;
            if (onlyScan)
            {
                // Keys start right after the folder and its separator.
                _startIndex = _targetFolder.Length + 1;
                ScanFolder(folder, true);
                ScanFiles();
            }
            else
                Scan();
        }

        private void Init(string folder, BackupTask backupTask)
        {
            Directories = new SortedList<String, DirectoryInfo>();
            Files = new SortedList<String, FileInfo>();
            _targetFolder = folder;
            // Nine is the length of \Current\. For a target D:\B, keys start at index 13, so
            // D:\B\Current\c\data becomes c\data.
            _startIndex = _targetFolder.Length + 9;
            _backupTask = backupTask;
        }

        private void Scan()
        {
            if (!Directory.Exists(_targetFolder + @"\Current"))
                Directory.CreateDirectory(_targetFolder + @"\Current");
            if (!Directory.Exists(_targetFolder + @"\F"))
                Directory.CreateDirectory(_targetFolder + @"\F");
            if (!Directory.Exists(_targetFolder + @"\D"))
                Directory.CreateDirectory(_targetFolder + @"\D");

            ScanFolder(_targetFolder + @"\Current", true);
            if (_backupTask.AbortRequested)
                return;
            ScanFiles();
        }

        /// <summary>
        /// With mainFolder true, the first-level subfolders are walked but not recorded; only
        /// deeper folders go into Directories.
        /// </summary>
        private void ScanFolder(String currentDir, Boolean mainFolder)
        {
            List<DirectoryInfo> containedDir = Directory.GetDirectoryInfos(currentDir);
            foreach (DirectoryInfo dir in containedDir)
            {
                if (!mainFolder)
                {
                    Directories.Add(dir.FullName.Substring(_startIndex).ToLower(), dir);
                }
                ScanFolder(dir.FullName, false);
                if (_backupTask.AbortRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Only files inside recorded folders are indexed, so files directly in the base folder or
        /// in its first-level folders are not listed. A duplicate key makes Add throw.
        /// </summary>
        private void ScanFiles()
        {
            foreach (DirectoryInfo dossier in Directories.Values)
            {
                string[] fichiers = Directory.GetFiles(dossier.FullName);
                foreach (string fichier in fichiers)
                {
                    Files.Add(fichier.Substring(_startIndex).ToLower(), new FileInfo(fichier));
                    if (_backupTask.AbortRequested)
                        return;
                }
                if (_backupTask.AbortRequested)
                    return;
            }
        }

        public void AddFolder(String folderName)
        {
            // The key starts where the scanned keys start, below Current or the scanned folder.
            int startIndx = _startIndex + _indexMoveRight;
            // Adding a folder whose key is already present throws.
            Directories.Add(folderName.Substring(startIndx).ToLower(), new DirectoryInfo(folderName));
        }

        public void AddFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // Uses _startIndex without _indexMoveRight, so the key has the same form as the
            // scanned file keys.
            Files.Add(fi.FullName.Substring(_startIndex).ToLower(), fi);
        }

    }


}
