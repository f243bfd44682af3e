/*
 * Checks saving and loading of settings and the language, the schedule rules and the run logs. The
 * tests use the real files in Globals.ApplicationFolder and the shared Globals.Settings, so each
 * test sets or loads the settings it needs. SaveSetting reads a TreeView whose node Tags hold
 * paths and whose Checked flags mark the selection. xUnit makes a new instance for each test and
 * calls Dispose after it; Dispose deletes the language file and restores the culture captured when
 * the instance was made, while the settings file stays as the last test left it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml;
using PribeZa.Tools;
using Xunit;

namespace PribeZa.Tests
{
    /// <summary>
    /// The settings file and the language file, through Globals.SaveSettings, LoadSettings and
    /// SaveLanguage; the schedule rules; the run logs.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        static readonly string SettingsFile = Globals.ApplicationFolder + "\\PribeZa.settings.xml";
        static readonly string LanguageFile = Globals.ApplicationFolder + "\\PribeZa.Language.settings";
        /// <summary>
        /// Captured before each test, since LoadSettings can change Application.CurrentCulture.
        /// </summary>
        readonly CultureInfo _culture = Application.CurrentCulture;

        public void Dispose()
        {
            File.Delete(LanguageFile);
            Application.CurrentCulture = _culture;
        }

        [Fact]
        public void SavedJobIsLoadedBackWithEveryField()
        {
            var tree = new TreeView();
            // A checked folder with an unchecked file below it, plus a checked file on a share at
            // the root; the job name and the share path contain XML special characters.
            var folder = new TreeNode("data", 1, 1) { Tag = @"X:\data", Checked = true };
            folder.Nodes.Add(new TreeNode("skip.txt", 0, 0) { Tag = @"X:\data\skip.txt" });
            tree.Nodes.Add(folder);
            tree.Nodes.Add(new TreeNode("b.txt", 0, 0) { Tag = @"\\SRV\share\b & c.txt", Checked = true });
            var manager = new SettingsManager { SettingHeight = 500, SettingWidth = 700, UseStatusServer = true, StatusPort = 4343 };
            // The asserts below show the arguments after the target: start hour, wait hour,
            // generations, log level, log to disk, log not in memory and cache.
            Assert.True(manager.SaveSetting("Job <1> & more", tree, "/backup/target", 22, 6, 7, (int)Globals.LogLevel.Error, true, true, false));
            Globals.Settings = manager;

            Globals.SaveSettings();
            Globals.LoadSettings();

            var loaded = Globals.Settings;
            // LoadSettings builds a new manager instead of keeping the saved one, so every value
            // checked below was read back from the file.
            Assert.NotSame(manager, loaded);
            Assert.Equal(new object[] { 500, 700, true, 4343 }, new object[] { loaded.SettingHeight, loaded.SettingWidth, loaded.UseStatusServer, loaded.StatusPort });
            var job = Assert.Single(loaded.NextRunningTasks);
            Assert.Same(job, loaded.Setting("Job <1> & more"));
            Assert.Equal("/backup/target", job.TargetFolder);
            Assert.Equal(new object[] { 22, 6, 7, Globals.LogLevel.Error, true, true, false },
                new object[] { job.StartHour, job.WaitHour, job.Generations, job.LogLevel, job.LogToDisk, job.LogNotInMemory, job.Cache });
            Assert.Equal(new[] { @"X:\data" }, job.SelectedFolder.Keys);
            Assert.True(job.SelectedFolder[@"X:\data"]);
            // The unchecked file below the checked folder is stored in SelectedFiles as false,
            // next to the checked share file stored as true.
            Assert.Equal(new[] { @"\\SRV\share\b & c.txt", @"X:\data\skip.txt" }, job.SelectedFiles.Keys);
            Assert.False(job.SelectedFiles[@"X:\data\skip.txt"]);
            Assert.True(job.SelectedFiles[@"\\SRV\share\b & c.txt"]);
        }

        [Fact]
        public void EmptySelectionOrDeleteTakesTheJobOutOfTheQueue()
        {
            var tree = new TreeView();
            tree.Nodes.Add(new TreeNode("data", 1, 1) { Tag = @"X:\data", Checked = true });
            var manager = new SettingsManager();
            Assert.True(manager.SaveSetting("kept", tree, "/t", 1, 2, 5, 0, false, false, true));
            Assert.True(manager.SaveSetting("emptied", tree, "/t", 1, 2, 5, 0, false, false, true));
            Assert.True(manager.SaveSetting("deleted", tree, "/t", 1, 2, 5, 0, false, false, true));
            tree.Nodes[0].Checked = false;

            // After the only node is unchecked, saving selects nothing and returns false; the
            // asserts below show that the job has left both SettingNames and the queue.
            Assert.False(manager.SaveSetting("emptied", tree, "/t", 1, 2, 5, 0, false, false, true));
            Assert.True(manager.DeleteSetting("deleted"));
            // Deleting a name that is no longer there returns false.
            Assert.False(manager.DeleteSetting("deleted"));

            Assert.Equal(new[] { "kept" }, manager.SettingNames.Keys);
            Assert.Equal(new[] { "kept" }, manager.NextRunningTasks.ConvertAll(s => s.Name));
        }

        [Fact]
        public void SettingsFileThatDoesNotParseIsReplacedByEmptySettings()
        {
            // The file stops after its opening tags, so it does not parse.
            File.WriteAllText(SettingsFile, "<RDWinBackup><Manager>");

            Globals.LoadSettings();

            Assert.Empty(Globals.Settings.Settings);
            // LoadSettings falls back to empty settings with the default status port and writes
            // them over the broken file.
            Assert.Equal(4242, Globals.Settings.StatusPort);
            var xml = new XmlDocument();
            xml.Load(SettingsFile);
            Assert.Equal("4242", xml.SelectSingleNode("RDWinBackup/Manager/StatusPort").InnerText);
        }

        [Fact]
        public void ReloadKeepsTheJobsWhileTheSettingsFileIsHalfWritten()
        {
            var tree = new TreeView();
            tree.Nodes.Add(new TreeNode("data", 1, 1) { Tag = @"X:\data", Checked = true });
            Globals.Settings = new SettingsManager();
            Assert.True(Globals.Settings.SaveSetting("kept", tree, "/t", 1, 2, 5, 0, false, false, true));
            Globals.SaveSettings();
            Globals.LoadSettings();
            var loaded = Globals.Settings;
            File.WriteAllText(SettingsFile, "<RDWinBackup><Manager>");
            // The last-write time is set a minute ahead of now, which is later than the load.
            File.SetLastWriteTime(SettingsFile, DateTime.Now.AddMinutes(1));

            Globals.ReloadSettings();

            // Unlike LoadSettings, ReloadSettings keeps the loaded manager and leaves the broken
            // file untouched.
            Assert.Same(loaded, Globals.Settings);
            Assert.Equal("<RDWinBackup><Manager>", File.ReadAllText(SettingsFile));
            // Once the file is whole again, the next reload reads it.
            Globals.SaveSettings();
            // Two minutes ahead, so the whole file is newer again than the broken one was.
            File.SetLastWriteTime(SettingsFile, DateTime.Now.AddMinutes(2));
            Globals.ReloadSettings();
            Assert.NotSame(loaded, Globals.Settings);
            Assert.Equal(new[] { "kept" }, Globals.Settings.SettingNames.Keys);
        }

        [Fact]
        public void LanguageFileIsReadInTheTextAndTheOlderBinaryForm()
        {
            Globals.SaveLanguage("de-DE");
            // The culture is set to invariant first, so the load below has to set it again.
            Application.CurrentCulture = CultureInfo.InvariantCulture;
            Globals.LoadSettings();
            Assert.Equal("de-DE", Globals.ApplicationCulture.Name);

            using (var stream = File.Create(LanguageFile)) {
                // The older form is the culture name as a string serialized with BinaryFormatter;
                // LoadSettings reads it too and sets both ApplicationCulture and
                // Application.CurrentCulture.
                new BinaryFormatter().Serialize(stream, "fr-FR");
            }
            Globals.LoadSettings();
            Assert.Equal("fr-FR", Globals.ApplicationCulture.Name);
            Assert.Equal("fr-FR", Application.CurrentCulture.Name);
        }

        [Fact]
        public void IntervalWrapsPastMidnight()
        {
            // Start at 22 and repeat every 6 hours: 22, then 28 wraps to 4, then 10 and 16; every
            // other hour is refused.
            var setting = new Setting("night") { StartHour = 22, WaitHour = 6 };
            foreach (var hour in new[] { 22, 4, 10, 16 }) {
                Assert.True(setting.CanRunNow(hour), hour.ToString());
            }
            foreach (var hour in new[] { 23, 0, 3, 5, 21 }) {
                Assert.False(setting.CanRunNow(hour), hour.ToString());
            }
        }

        [Fact]
        public void IntervalZeroRunsOnlyAtTheStartHour()
        {
            var setting = new Setting("once") { StartHour = 5, WaitHour = 0 };
            for (int hour = 0; hour < 24; hour++) {
                // With a wait of zero, only the start hour itself matches.
                Assert.Equal(hour == 5, setting.CanRunNow(hour));
            }
        }

        [Fact]
        public void NextRunningTaskWithoutTimeReturnsTheHeadAndMovesItToTheBack()
        {
            var manager = new SettingsManager();
            // Both start hours are twelve hours from the current one, yet NextRunningTask(false)
            // still returns the head of the queue and moves it to the back.
            var first = new Setting("first") { StartHour = (DateTime.Now.Hour + 12) % 24 };
            var second = new Setting("second") { StartHour = (DateTime.Now.Hour + 12) % 24 };
            manager.NextRunningTasks.AddRange(new[] { first, second });

            Assert.Same(first, manager.NextRunningTask(false));
            Assert.Equal(new[] { second, first }, manager.NextRunningTasks);
            Assert.Same(second, manager.NextRunningTask(false));
            Assert.Equal(new[] { first, second }, manager.NextRunningTasks);
        }

        [Fact]
        public void LogManagerKeepsOneLogPerJobAndHour()
        {
            var logs = new LogManager();
            var job = new Setting("job");
            // Logs are keyed by job name and start hour as yyyyMMddHH: 9:05 and 9:50 share a key,
            // the later text replacing the earlier, while 10:00 gets a key of its own.
            logs.SetLog(job, new DateTime(2026, 12, 14, 9, 5, 0), "first");
            logs.SetLog(job, new DateTime(2026, 12, 14, 9, 50, 0), "second");
            logs.SetLog(job, new DateTime(2026, 12, 14, 10, 0, 0), "third");
            logs.SetLog(new Setting("other"), new DateTime(2026, 12, 14, 9, 0, 0), "other");

            Assert.Equal(new[] { "2026121409", "2026121410" }, logs.GetStartKeys(job));
            Assert.Equal("second", logs.GetLog(job, "2026121409"));

            // Removing one of two runs keeps the job listed; removing its last run drops the name
            // and leaves it no start keys.
            logs.RemoveLog(job, "2026121409");
            Assert.Equal(new[] { "job", "other" }, logs.GetSettingNames());
            logs.RemoveLog(job, "2026121410");
            Assert.Equal(new[] { "other" }, logs.GetSettingNames());
            Assert.Empty(logs.GetStartKeys(job));
        }
    }
}
