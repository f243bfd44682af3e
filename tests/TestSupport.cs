using System;
using System.IO;
using System.Threading;
using PribeZa.Tools;
using Xunit;

// The program keeps its state in static classes (Globals), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeZa.Tests
{
    /// <summary>
    /// Folders for the tests under the stand-in's root, and a backup run that waits for its end.
    /// </summary>
    static class TestSupport
    {
        public static readonly string Root = MakeRoot();

        static string MakeRoot()
        {
            var root = Environment.GetEnvironmentVariable("PRIBEZA_WINROOT");
            if (string.IsNullOrEmpty(root)) {
                root = Path.Combine(Path.GetTempPath(), "pribeza-tests-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("PRIBEZA_WINROOT", root);
            }
            Directory.CreateDirectory(Path.Combine(root, "X"));
            // As at the program's start: the settings and the culture the backup thread takes.
            Globals.LoadSettings();
            return root;
        }

        static string Unique(string name)
        {
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Where a Windows path (X:\... or \\server\share\...) lies on this machine.
        /// </summary>
        public static string LinuxPath(string windowsPath)
        {
            return Root + "/" + windowsPath.Replace(":", "").Replace('\\', '/');
        }

        /// <summary>
        /// A new folder on drive X:, given as its Windows path.
        /// </summary>
        public static string NewDriveFolder(string name)
        {
            var windowsPath = @"X:\" + Unique(name);
            Directory.CreateDirectory(LinuxPath(windowsPath));
            return windowsPath;
        }

        /// <summary>
        /// A new network computer of the stand-in, given as \\name.
        /// </summary>
        public static string NewComputer(string name)
        {
            var computer = @"\\" + Unique(name).ToUpper();
            Directory.CreateDirectory(LinuxPath(computer));
            return computer;
        }

        /// <summary>
        /// A new backup target: a folder of this machine, outside the stand-in's root.
        /// </summary>
        public static string NewTargetFolder()
        {
            var target = Path.Combine(Path.GetTempPath(), Unique("pribeza-target"));
            Directory.CreateDirectory(target);
            return target;
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static Setting NewJob(string name, string target, params string[] sources)
        {
            var setting = new Setting(name) { TargetFolder = target, Generations = 5, LogLevel = Globals.LogLevel.Alles };
            foreach (var source in sources) {
                setting.SelectedFolder.Add(source, true);
            }
            return setting;
        }

        /// <summary>
        /// Starts the job through the BackupManager and waits until the manager has let it go.
        /// </summary>
        public static BackupTask RunBackup(Setting setting)
        {
            BackupTask task = null;
            using (var finished = new ManualResetEvent(false)) {
                // The manager still holds the task while BackupFinished is raised.
                EventHandler handler = (sender, e) => {
                    task = Globals.BackupManager.BackupTask;
                    finished.Set();
                };
                Globals.BackupManager.BackupFinished += handler;
                try {
                    Globals.BackupManager.StartTaskNow(setting);
                    Assert.True(finished.WaitOne(60000), "the backup did not finish");
                    Assert.True(SpinWait.SpinUntil(() => !Globals.BackupManager.IsTaskRunning, 10000));
                    return task;
                }
                finally {
                    Globals.BackupManager.BackupFinished -= handler;
                }
            }
        }
    }
}
