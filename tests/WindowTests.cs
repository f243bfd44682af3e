using System;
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
        static T Control<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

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
                dialog.Shown += (sender, e) => {
                    Control<ComboBox>(dialog, "cbSettings").SelectedItem = "Big";
                    Control<Button>(dialog, "btnDelete").PerformClick();
                    Control<Button>(dialog, "btnClose").PerformClick();
                };
                dialog.ShowDialog();
            }

            Globals.LoadSettings();
            Assert.Equal(new[] { "Documents" }, Globals.Settings.SettingNames.Keys);
        }
    }
}
