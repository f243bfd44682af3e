/*
 * Builds the source side of a backup from a Setting. Every selected folder is walked recursively,
 * then every selected file not yet found is added. Each directory and file goes into a sorted
 * list, keyed by a lowercase path relative to its drive or share. Each addition also raises the
 * BackupTask's directory, file and byte counters. The task's abort flag is checked throughout so a
 * scan can stop early. Unreachable roots are remembered so callers can ask whether a relative path
 * lies on one.
 */
using System;
using System.Collections.Generic;
using PribeZa.Tools.IO;

using System.ComponentModel;

namespace PribeZa.Tools
{
    public class SourceInfo
    {
        private SortedList<String, Boolean> _sourceFolder;//List of source folders that are scanned or not
        private SortedList<String, Boolean> _sourceFiles;
        
        private SortedList<string, DirectoryInfo> _directories;//The list of folders, including those found during the scan
        private SortedList<string, FileInfo> _files;//The list of files, including those found during the scan
        private List<string> _notReachable;//List of non-accessible folders, be they source or intermediate

        /// <summary>
        /// Source of the folder and file selections. _indexFolder is the position, in the sorted
        /// folder list, of the folder being scanned.
        /// </summary>
        private Setting _setting;
        private Int32 _indexFolder;

        private BackupTask _backupTask;

        public SortedList<string, DirectoryInfo> Directories { get { return _directories; } }
        public SortedList<string, FileInfo> Files { get { return _files; } }

        /// <summary>
        /// Write-only shortcut: assigning adds the entry under its relative path and counts it. A
        /// key that is already present makes SortedList.Add throw an ArgumentException before the
        /// counter changes.
        /// </summary>
        private DirectoryInfo DirectoryAdd
        {
            set
            {
                _directories.Add(RelativePath(value.FullName), value);
                _backupTask.BackupDirectories++;
            }
        }
        /// <summary>
        /// Works like DirectoryAdd for files, and also adds the file's size to the task's byte
        /// total.
        /// </summary>
        private FileInfo FileAdd
        {
            set
            {
                _files.Add(RelativePath(value.FullName), value);
                _backupTask.BackupFiles++;
                _backupTask.BackupBytes += value.FileData.FileSize;
            }
        }

        public SourceInfo(Setting setting, BackupTask backupTask)
        {
            _directories = new SortedList<string, DirectoryInfo>();
            _files = new SortedList<string, FileInfo>();
            _notReachable = new List<string>();
            _setting = setting;
            _backupTask = backupTask;
            // The whole scan runs inside the constructor, so the lists are complete when it
            // returns, or cut short if an abort was requested.
            Scan();
        }

        private void Scan()
        {
            _sourceFolder = _setting.SelectedFolder;
            _sourceFiles = _setting.SelectedFiles;
            _indexFolder = 0;
            //Scanner les dossiers sources
            while (_indexFolder < _sourceFolder.Count)
            {
                // Excluded entries are skipped by ScanSubFolder, and entries that lie inside an
                // excluded folder are scanned when the loop reaches them.
                ScanSubFolder(_sourceFolder.Keys[_indexFolder]);
                if (_backupTask.AbortRequested)
                    return;
                _indexFolder++;
            }

            if (_backupTask.AbortRequested)
                return;

            ScanFiles();
        }

        private void ScanSubFolder(String path)
        {
            // Skip the source folders that are not selected
            if (_sourceFolder.ContainsKey(path))
            {
                // An excluded source folder is skipped, whether the loop in Scan or the recursion
                // reaches it. Subfolders reached by recursion that are not keys pass through.
                if (!_sourceFolder[path])
                    return;
            }
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);

                DirectoryAdd = dir;
                // Adds each ancestor up to the drive or share root that is not already listed, so
                // the list holds the whole chain of parents.
                while ((dir = dir.Parent) != null)
                {
                    if (!_directories.ContainsKey(RelativePath(dir.FullName)))
                        DirectoryAdd = dir;

                    if (_backupTask.AbortRequested)
                        return;
                }

                string[] dossiers = Directory.GetDirectories(path);

                foreach (string sousDossier in dossiers)
                {
                    ScanSubFolder(sousDossier);
                    if (_backupTask.AbortRequested)
                        return;
                }
            }
            catch (Win32Exception e)
            {
                // TestRootFolder decides the message: a missing root logs the path as not
                // reachable, and a reachable root logs a scan error.
                if (!TestRootFolder(path))
                    _backupTask.AddLog(String.Format(ResManager.Str("ErrorPathNotReachable"), path, System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                else
                    _backupTask.AddLog(String.Format(ResManager.Str("ErrorPathScan"), path, System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                return;
            }
            catch (Exception e)
            {
                _backupTask.AddLog(String.Format(ResManager.Str("ErrorPathScan"), path, System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                return;
            }
            {
                // Reached only when the folder scan did not throw, since both catch blocks return.
                // A file is taken unless the file selection lists it with false. A failure on one
                // file is logged, and the remaining files are still processed.
                List<FileInfo> fichiers = Directory.GetFileInfos(path);
                foreach (FileInfo fichier in fichiers)
                {
                    if (!_sourceFiles.ContainsKey(fichier.FullName) || _sourceFiles[fichier.FullName])
                    {
                        try
                        {
                            FileAdd = fichier;
                            if (_backupTask.AbortRequested)
                                return;
                        }
                        catch (Exception e)
                        {
                            _backupTask.AddLog(String.Format(ResManager.Str("ErrorFileScan"), fichier.FullName, System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                        }
                    }
                }
            }
        }

        private void ScanFiles()
        {
            // Files listed with true that the folder scan has not already collected are added
            // here, together with their folder and all its parents.
            foreach (string fileName in _sourceFiles.Keys)
            {
                if (_backupTask.AbortRequested)
                    return;

                if (_sourceFiles[fileName] && !_files.ContainsKey(RelativePath(fileName)))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(fileName);
                        FileAdd = fi;

                        DirectoryInfo di = fi.Directory;

                        string dirRelativeName;
                        // Starts with the file's own folder and climbs to the root, adding only
                        // folders that are not yet present.
                        do
                        {
                            dirRelativeName = RelativePath(di.FullName);
                            if (!_directories.ContainsKey(dirRelativeName))
                                DirectoryAdd = di;

                        } while ((di = di.Parent) != null);
                    }
                    catch (Exception e)
                    {
                        // When the root is unreachable, the message names the folder part of the
                        // path instead of the file.
                        if (!TestRootFolder(fileName))
                            _backupTask.AddLog(String.Format(ResManager.Str("ErrorPathNotReachable"), fileName.Substring(0, fileName.LastIndexOf("\\")), System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                        else
                            _backupTask.AddLog(String.Format(ResManager.Str("ErrorFileScan"), fileName, System.Environment.NewLine, e.Message), Globals.LogLevel.Error);
                    }

                    if (_backupTask.AbortRequested)
                        return;
                }
            }
        }


        /// <summary>
        /// Drive paths keep the drive letter and drop the colon: C:\Data\X gives c\data\x, and C:\
        /// gives c. UNC paths join server and share with an underscore: \\srv\share\dir gives
        /// srv_share\dir. A UNC path needs at least a server part and a share part, or indexing
        /// parts[1] throws.
        /// </summary>
        private string RelativePath(String path)
        {
            string RelativePath = "";
            if (path.IndexOf(":") == 1)
            {
                RelativePath = path.Substring(0, 1);

                if (path.Length > 3)
                    RelativePath += path.Substring(2);
            }
            else
            {
                string[] parts = path.Substring(2).Replace(@"\\", @"\").Split('\\');
                if (parts.Length > 2)
                    RelativePath = string.Format(@"{0}_{1}\{2}", parts[0], parts[1], string.Join("\\", parts, 2, parts.Length - 2));
                else
                    RelativePath = string.Format(@"{0}_{1}", parts[0], parts[1]);
            }
            return RelativePath.ToLower();
        }

        /// <summary>
        /// Tests the share root (\\srv\share) or the first three characters of the path (C:\). A
        /// root that is missing, or whose test throws, is stored once in _notReachable under its
        /// relative name, and false is returned.
        /// </summary>
        private Boolean TestRootFolder(string path)
        {
            string rootPath = "";
            string[] parts;

            if (path.StartsWith(@"\"))
            {
                parts = path.Substring(2).Replace(@"\\", @"\").Split('\\');
                rootPath = string.Format(@"\\{0}\{1}", parts[0], parts[1]);
            }
            else
            {
                rootPath = path.Substring(0, 3);
            }
            try
            {
                if (Directory.Exists(rootPath))
                    return true;
                else
                {
                    String relativeName = RelativePath(rootPath);
                    if (!_notReachable.Contains(relativeName))
                        _notReachable.Add(relativeName);
                    return false;
                }
            }
            catch
            {
                String relativeName = RelativePath(rootPath);
                if (!_notReachable.Contains(relativeName))
                    _notReachable.Add(relativeName);
                return false;
            }
        }


        /// <summary>
        /// Compares only the first segment of a relative path, the drive letter or server_share,
        /// with the stored roots. For example, c\data\x is matched by c.
        /// </summary>
        public Boolean IsFileOrFolderNotReachable(string relativeFileOrFolder)
        {
            return _notReachable.Contains(relativeFileOrFolder.Split('\\')[0]);
        }
    }
    
}
