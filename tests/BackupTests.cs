/*
 * Runs whole backups through the shared Globals.BackupManager on TestSupport jobs, then checks the
 * target. F/<generation> holds the files a run copied, Current holds the whole tree, and
 * D/<generation> receives files deleted from the sources. A generation's name comes from the run's
 * start hour, so a test that runs twice renames the first generation to an older name, which gives
 * the second run a folder of its own. Source paths are built in Windows form and written through
 * the paths TestSupport.LinuxPath returns for them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PribeZa.Tools;
using Xunit;

namespace PribeZa.Tests
{
    /// <summary>
    /// Backup runs through BackupManager.StartTaskNow, on folders of the stand-in's drive X: and
    /// network, into a target folder of this machine.
    /// </summary>
    public class BackupTests
    {
        /// <summary>
        /// Generation folder and log key of a run: StartTime as yyyyMMddHH, so every run started
        /// within one clock hour gets the same name.
        /// </summary>
        static string Generation(BackupTask task)
        {
            return string.Format("{0:yyyyMMddHH}", task.StartTime);
        }

        [Fact]
        public void RunsCopyNewAndChangedFilesLinkThemIntoCurrentAndMoveDeletedOnesIntoD()
        {
            var folder = TestSupport.NewDriveFolder("source");
            var share = TestSupport.NewComputer("srv") + @"\Share";
            var source = TestSupport.LinuxPath(folder);
            TestSupport.Write(source + "/a.txt", "first");
            TestSupport.Write(source + "/sub/b.txt", "b");
            TestSupport.Write(source + "/sub/c.txt", "c");
            TestSupport.Write(TestSupport.LinuxPath(share) + "/docs/d.txt", "d");
            TestSupport.Write(TestSupport.LinuxPath(share) + "/docs/old/e.txt", "e");
            // Fixed last-write times on a file and on two folders; the asserts below expect
            // Current to carry them over.
            File.SetLastWriteTime(source + "/a.txt", new DateTime(2020, 1, 2, 3, 4, 5));
            Directory.SetLastWriteTime(source + "/sub", new DateTime(2019, 1, 1));
            Directory.SetLastWriteTime(TestSupport.LinuxPath(share) + "/docs/old", new DateTime(2018, 1, 1));
            var target = TestSupport.NewTargetFolder();
            var setting = TestSupport.NewJob("runs", target, folder, share + @"\docs");
            setting.LogToDisk = true;

            var task = TestSupport.RunBackup(setting);

            var generation = Generation(task);
            // Where the drive folder lands below Current, F and D: "X/" followed by the folder
            // path without its first three characters, which are the drive letter, colon and
            // backslash.
            var drive = "X/" + folder.Substring(3);
            var current = Path.Combine(target, "Current", drive);
            var copied = Path.Combine(target, "F", generation, drive);
            Assert.Equal("first", File.ReadAllText(copied + "/a.txt"));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), File.GetLastWriteTime(current + "/a.txt"));
            Assert.Equal("c", File.ReadAllText(current + "/sub/c.txt"));
            // Name of the share below Current and D: its first two characters are dropped and each
            // backslash becomes an underscore, so \\srv\Share would give srv_Share.
            var shareFolder = share.Substring(2).Replace('\\', '_');
            Assert.Equal("d", File.ReadAllText(Path.Combine(target, "Current", shareFolder, "docs/d.txt")));
            Assert.Equal(new DateTime(2019, 1, 1), Directory.GetLastWriteTime(current + "/sub"));
            Assert.Equal(new DateTime(2018, 1, 1), Directory.GetLastWriteTime(Path.Combine(target, "Current", shareFolder, "docs/old")));
            // Current holds hard links to the generation's copies.
            File.AppendAllText(copied + "/sub/b.txt", "+");
            Assert.Equal("b+", File.ReadAllText(current + "/sub/b.txt"));
            // With LogToDisk set, the log is written to <generation>.log in the target, and the
            // same text is kept in LogManager under the generation key.
            Assert.Contains("Backup finished", File.ReadAllText(Path.Combine(target, generation + ".log")));
            Assert.Contains("Backup finished", Globals.BackupManager.LogManager.GetLog(setting, generation));

            // The first run's generation is made older, so the second run gets a folder of its own.
            Directory.Move(Path.Combine(target, "F", generation), Path.Combine(target, "F", "2000010100"));
            File.WriteAllText(source + "/a.txt", "changed");
            TestSupport.Write(source + "/sub/new.txt", "new");
            File.Delete(source + "/sub/c.txt");
            File.Delete(TestSupport.LinuxPath(share) + "/docs/d.txt");
            setting.LogToDisk = false;

            generation = Generation(TestSupport.RunBackup(setting));

            copied = Path.Combine(target, "F", generation, drive);
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(copied).Select(Path.GetFileName));
            Assert.Equal(new[] { "new.txt" }, Directory.GetFiles(copied + "/sub").Select(Path.GetFileName));
            Assert.Equal("changed", File.ReadAllText(current + "/a.txt"));
            Assert.Equal("new", File.ReadAllText(current + "/sub/new.txt"));
            Assert.False(File.Exists(current + "/sub/c.txt"));
            // Deleted files leave Current and are kept under D/<generation> at the same relative
            // path, for the drive and for the share alike.
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "D", generation, drive, "sub/c.txt")));
            Assert.Equal("d", File.ReadAllText(Path.Combine(target, "D", generation, shareFolder, "docs/d.txt")));
            Assert.False(File.Exists(Path.Combine(target, "Current", shareFolder, "docs/d.txt")));
        }

        [Fact]
        public void GenerationsPastTheLimitAreMergedIntoTheOldestKept()
        {
            var folder = TestSupport.NewDriveFolder("prune");
            TestSupport.Write(TestSupport.LinuxPath(folder) + "/kept.txt", "kept");
            var target = TestSupport.NewTargetFolder();
            var setting = TestSupport.NewJob("prune", target, folder);
            // With a limit of two, the second run sees three generation folders: the renamed first
            // one, an empty one made by hand, and its own.
            setting.Generations = 2;
            var generation = Generation(TestSupport.RunBackup(setting));
            var drive = "X/" + folder.Substring(3);
            var f = Path.Combine(target, "F");
            Directory.Move(Path.Combine(f, generation), Path.Combine(f, "2000010100"));
            TestSupport.Write(Path.Combine(f, "2000010100", drive, "gone.txt"), "only in the old generation");
            Directory.CreateDirectory(Path.Combine(f, "2000010200"));

            TestSupport.RunBackup(setting);

            // The oldest folder is removed and its kept.txt now sits in the next one, but
            // gone.txt, which existed only in the oldest generation, is not carried over.
            Assert.False(Directory.Exists(Path.Combine(f, "2000010100")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(f, "2000010200", drive, "kept.txt")));
            Assert.False(File.Exists(Path.Combine(f, "2000010200", drive, "gone.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "Current", drive, "kept.txt")));

            // With one generation the newest existing one is kept to merge into.
            setting.Generations = 1;
            TestSupport.RunBackup(setting);

            Assert.False(Directory.Exists(Path.Combine(f, "2000010200")));
            // The rename freed the first run's name, so the second run reused it; with one
            // generation the remaining older folder is merged into it and removed.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(f, generation, drive, "kept.txt")));
        }

        [Fact]
        public void ExcludedSubfoldersAreLeftOutAndAFolderCheckedInsideOneIsBackedUp()
        {
            var folder = TestSupport.NewDriveFolder("exclude");
            var source = TestSupport.LinuxPath(folder);
            foreach (var file in new[] { "b/b.txt", "c/c.txt", "c/d/d.txt", "c/d/e/e.txt" }) {
                TestSupport.Write(source + "/" + file, file);
            }
            var target = TestSupport.NewTargetFolder();
            // The sources are the folder and folder\c\d\e; b and c\d are added as false entries,
            // and the result shows that both are left out.
            var setting = TestSupport.NewJob("exclude", target, folder, folder + @"\c\d\e");
            setting.SelectedFolder.Add(folder + @"\b", false);
            setting.SelectedFolder.Add(folder + @"\c\d", false);

            TestSupport.RunBackup(setting);

            var current = Path.Combine(target, "Current", "X/" + folder.Substring(3));
            // b/b.txt and c/d/d.txt are in excluded folders; e below the excluded c\d is a source
            // of its own, so e.txt is still backed up.
            Assert.Equal(new[] { "c/c.txt", "c/d/e/e.txt" }, Directory.GetFiles(current, "*", SearchOption.AllDirectories)
                .Select(p => p.Substring(current.Length + 1)).OrderBy(p => p));
        }

        [Fact]
        public void TargetOnANetworkShareGetsItsFoldersThere()
        {
            var folder = TestSupport.NewDriveFolder("totheshare");
            TestSupport.Write(TestSupport.LinuxPath(folder) + "/a.txt", "a");
            // The target is a folder on a share, created through its LinuxPath form before the
            // run; F and Current are then looked up below that same path.
            var target = TestSupport.NewComputer("nas") + @"\Backup";
            Directory.CreateDirectory(TestSupport.LinuxPath(target));

            var generation = Generation(TestSupport.RunBackup(TestSupport.NewJob("share", target, folder)));

            var drive = "X/" + folder.Substring(3);
            Assert.Equal("a", File.ReadAllText(Path.Combine(TestSupport.LinuxPath(target), "F", generation, drive, "a.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(TestSupport.LinuxPath(target), "Current", drive, "a.txt")));
        }

        [Fact]
        public void FolderAddedToATargetIndexGetsTheKeyOfAScannedOne()
        {
            var target = TestSupport.NewTargetFolder();
            Directory.CreateDirectory(Path.Combine(target, "Current/x/scanned"));
            // The constructor scans Current, so "scanned" comes from the scan and "added" only
            // from AddFolder.
            var index = new TargetInfo(target, new BackupTask(new Setting("index")));
            Directory.CreateDirectory(Path.Combine(target, "Current/x/added"));

            index.AddFolder(target + @"\Current\x\added");

            // AddFolder takes the full Windows-form path and stores it relative to Current with
            // backslashes, like the scanned key; "added" is expected first although it came later,
            // so the keys are kept sorted.
            Assert.Equal(new[] { @"x\added", @"x\scanned" }, index.Directories.Keys);
        }

        [Fact]
        public void ErrorsOfAStartGoToTheEventLog()
        {
            // StartTaskNow passes the NullReferenceException on to the caller and also writes an
            // error entry, whose message names the exception type, to the Application log under
            // Globals.EVENTSOURCENAME.
            Assert.Throws<NullReferenceException>(() => Globals.BackupManager.StartTaskNow(null));

            var entries = new EventLog("Application").Entries.Cast<EventLogEntry>();
            Assert.Contains(entries, e => e.Source == Globals.EVENTSOURCENAME && e.EntryType == EventLogEntryType.Error
                && e.Message.Contains("System.NullReferenceException"));
        }

        [Fact]
        public void StopEndsTheRunWithBackupFinishedSoTheNextOneCanStart()
        {
            var folder = TestSupport.NewDriveFolder("stop");
            for (int i = 0; i < 300; i++) {
                TestSupport.Write(TestSupport.LinuxPath(folder) + "/d" + i % 10 + "/f" + i + ".txt", "x");
            }
            var setting = TestSupport.NewJob("stop", TestSupport.NewTargetFolder(), folder);
            BackupTask task = null;
            using (var finished = new ManualResetEvent(false)) {
                EventHandler handler = (sender, e) => finished.Set();
                Globals.BackupManager.BackupFinished += handler;
                try {
                    Globals.BackupManager.StartTaskNow(setting);
                    // The task is taken right after the start, so its Log can still be read once
                    // BackupManager lets go of it.
                    task = Globals.BackupManager.BackupTask;
                    Globals.BackupManager.StopTaskNow();
                    // BackupFinished is raised on the backup thread, so the handler only sets the
                    // event and the test waits up to 30 seconds for it.
                    Assert.True(finished.WaitOne(30000), "BackupFinished was not raised");
                }
                finally {
                    Globals.BackupManager.BackupFinished -= handler;
                }
            }
            // BackupFinished comes while the manager still holds the task, so IsTaskRunning can
            // stay true a little longer, and the next start needs it false.
            Assert.True(SpinWait.SpinUntil(() => !Globals.BackupManager.IsTaskRunning, 10000));
            Assert.Contains("Stop requested", task.Log);
            Assert.Contains("Backup finished", task.Log);

            // Stop while BackupFinished is raised, when the log file is closed already, and before
            // a start, when there is none yet.
            setting.LogToDisk = true;
            EventHandler stop = (sender, e) => Globals.BackupManager.StopTaskNow();
            Globals.BackupManager.BackupFinished += stop;
            try {
                TestSupport.RunBackup(setting);
            }
            finally {
                Globals.BackupManager.BackupFinished -= stop;
            }
            // The test passes when neither this call nor the stop made inside BackupFinished
            // throws.
            new BackupTask(setting).Stop();
        }
    }
}
