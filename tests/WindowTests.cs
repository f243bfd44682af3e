/*
 * Drives the backup jobs dialog and the main window through their private controls, which are
 * found by reflection. Each test first saves a fresh set of jobs to the settings file and loads it
 * again. The first test deletes a job in the dialog and rereads the file. The second runs backups
 * from the main window, deletes a run's log and checks the log tree and list afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PribeZa.Forms;
using PribeZa.Tools;
using Xunit;

namespace PribeZa.Tests
{
    /// <summary>
    /// The backup jobs dialog and the main window, shown and clicked as the program does it.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Reads a private field of the form by name; an unknown name makes GetField return null,
        /// and GetValue then throws.
        /// </summary>
        static T Control<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Every job gets its own new target folder but shares the one source, and each is also
        /// planned to run. Saving then loading leaves the forms seeing what the file holds.
        /// </summary>
        static void SaveJobs(string source, params string[] names)
        {
            Globals.Settings = new SettingsManager();
            foreach (var name in names) {
                var job = TestSupport.NewJob(name, TestSupport.NewTargetFolder(), source);
                Globals.Settings.Settings.Add(name, job);
                Globals.Settings.NextRunningTasks.Add(job);
            }
            Globals.SaveSettings();
            Globals.LoadSettings();
        }

        /// <summary>
        /// Under Mono a modal dialog raises FormClosing (which reloads the settings) as soon as a
        /// button's DialogResult is set, so the dialog is shown with ShowDialog, as the main window
        /// shows it.
        /// </summary>
        [Fact]
        public void JobDeletedInTheDialogIsGoneFromTheSettingsFileAfterClose()
        {
            SaveJobs(TestSupport.NewDriveFolder("dialog"), "Documents", "Big");
            Globals.SelectableFolder = new SelectableFolder();
            using (var dialog = new FrmSettings()) {
                // ShowDialog blocks until the dialog closes, so the clicks run from the Shown
                // event, inside the dialog's own loop.
                dialog.Shown += (sender, e) => {
                    Control<ComboBox>(dialog, "cbSettings").SelectedItem = "Big";
                    Control<Button>(dialog, "btnDelete").PerformClick();
                    Control<Button>(dialog, "btnClose").PerformClick();
                };
                dialog.ShowDialog();
            }

            // Reloading proves the deletion reached the settings file, not only memory.
            Globals.LoadSettings();
            Assert.Equal(new[] { "Documents" }, Globals.Settings.SettingNames.Keys);
        }

        [Fact]
        public void DeleteLogTakesTheRunOutOfTheListAndTheNextRunsLogStillShows()
        {
            var folder = TestSupport.NewDriveFolder("logs");
            TestSupport.Write(TestSupport.LinuxPath(folder) + "/a.txt", "a");
            SaveJobs(folder, "Deleted log", "Next log");
            var form = new FrmMain();
            try {
                form.Show();
                var start = Control<Button>(form, "btnStart");
                var tree = Control<TreeView>(form, "tvLogs");
                // Clicks Start and pumps messages for up to 60 s until the backup ends, failing if
                // it still runs.
                Action run = () => {
                    start.PerformClick();
                    var end = DateTime.Now.AddSeconds(60);
                    while (Globals.BackupManager.IsTaskRunning && DateTime.Now < end) {
                        Application.DoEvents();
                    }
                    Assert.False(Globals.BackupManager.IsTaskRunning);
                };
                Func<string[]> jobs = () => tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                run();
                // The job's first child node is its run, and that node's text names the run in
                // HasLog below.
                var runNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Deleted log").Nodes[0];
                tree.SelectedNode = runNode;
                // Selecting the run fills the log list, so the asserts after the deletion show
                // that it was cleared.
                Assert.NotEmpty(Control<ListBox>(form, "lstLog").Items);

                Control<Button>(form, "btnDeleteLog").PerformClick();

                Assert.False(Globals.BackupManager.LogManager.HasLog(new Setting("Deleted log"), runNode.Text));
                Assert.DoesNotContain("Deleted log", jobs());
                Assert.Empty(Control<ListBox>(form, "lstLog").Items);
                // After another run the tree lists "Next log", and "Deleted log" stays out of it.
                run();
                Assert.Contains("Next log", jobs());
                Assert.DoesNotContain("Deleted log", jobs());
            }
            finally {
                form.Close();
            }
        }
    }
}
