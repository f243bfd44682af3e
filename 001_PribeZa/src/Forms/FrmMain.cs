using System;
using System.Windows.Forms;
using PribeZa.Tools;
using RDStatusServer;

namespace PribeZa.Forms
{
    /// <summary>
    /// Main window: opens the dialogs, starts and stops backups, shows the running backup and the
    /// run logs, polls the schedule and keeps the status web page going.
    /// </summary>
    public partial class FrmMain : Form {
        private WebServer _webServer;
        private SettingsManager _webServerSettings;
        /// <summary>
        /// Set on BackupStarted and cleared when BackupFinished reaches this thread, which happens
        /// while BackupManager still holds the task, so the status is only read while it exists.
        /// </summary>
        private bool _backupRunning;
        private long _lastPolledSecond;

        public FrmMain() {
            InitializeComponent();
            Globals.BackupManager.BackupStarted += BackupManager_BackupStarted;
            Globals.BackupManager.BackupFinished += BackupManager_BackupFinished;
            Globals.BackupManager.LogEvent += BackupManager_LogEvent;
            UpdateStatusServer();
            FillLogs();
        }

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e) {
            Globals.BackupManager.BackupStarted -= BackupManager_BackupStarted;
            Globals.BackupManager.BackupFinished -= BackupManager_BackupFinished;
            Globals.BackupManager.LogEvent -= BackupManager_LogEvent;
            Globals.BackupManager.StopTaskNow();
            if (_webServer != null) {
                _webServer.Stop();
            }
        }

        private void btnSettings_Click(object sender, EventArgs e) {
            using (var frmSettings = new FrmSettings()) {
                frmSettings.ShowDialog(this);
            }
            UpdateStatusServer();
        }

        private void btnOptions_Click(object sender, EventArgs e) {
            using (var options = new Options()) {
                options.ShowDialog(this);
            }
        }

        private void btnStart_Click(object sender, EventArgs e) {
            if (Globals.BackupManager.IsTaskRunning) {
                return;
            }
            var setting = Globals.Settings.NextRunningTask(false);
            if (setting != null) {
                Globals.BackupManager.StartTaskNow(setting);
            }
        }

        private void btnStop_Click(object sender, EventArgs e) {
            Globals.BackupManager.StopTaskNow();
        }

        /// <summary>
        /// NextRunningTask(true) answers only at hh:00:00, so the schedule is asked once in every
        /// second.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            Globals.ReloadSettings();
            UpdateStatusServer();
            var second = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            if (second != _lastPolledSecond && !Globals.BackupManager.IsTaskRunning) {
                _lastPolledSecond = second;
                var setting = Globals.Settings.NextRunningTask(true);
                if (setting != null) {
                    Globals.BackupManager.StartTaskNow(setting);
                }
            }
            ShowStatus();
        }

        private void BackupManager_BackupStarted(object sender, EventArgs e) {
            _backupRunning = true;
            if (_webServer != null) {
                _webServer.CurrentBackupTask = Globals.BackupManager.BackupTask;
            }
            ShowStatus();
        }

        /// <summary>
        /// Raised on the backup thread: handed to this thread, and waited for.
        /// </summary>
        private void BackupManager_BackupFinished(object sender, EventArgs e) {
            Invoke(new MethodInvoker(BackupEnded));
        }

        private void BackupEnded() {
            _backupRunning = false;
            if (_webServer != null) {
                _webServer.CurrentBackupTask = null;
            }
            ShowStatus();
        }

        private void BackupManager_LogEvent(object sender, BackupManager.LogEventInfo e) {
            Invoke(new MethodInvoker(FillLogs));
        }

        private void ShowStatus() {
            if (_backupRunning) {
                lblStep.Text = Globals.BackupManager.BackupStep;
                progressBar.Value = Globals.BackupManager.BackupProgress;
                lblStatus.Text = string.Format(ResManager.Str("MainStatus"), Globals.BackupManager.BackupedBytes / 1024 / 1024,
                    Globals.BackupManager.BackupBytes / 1024 / 1024, Globals.BackupManager.Transferrate, Globals.BackupManager.AverageTransferrate);
            }
            else {
                lblStep.Text = "";
                progressBar.Value = 0;
                lblStatus.Text = "";
            }
        }

        /// <summary>
        /// WebServer keeps the SettingsManager it was given, so it is made again whenever
        /// Globals.Settings is replaced: the settings dialog and ReloadSettings load a new one.
        /// </summary>
        private void UpdateStatusServer() {
            if (_webServerSettings == Globals.Settings) {
                return;
            }
            if (_webServer != null) {
                _webServer.Stop();
                _webServer = null;
            }
            _webServerSettings = Globals.Settings;
            if (Globals.Settings.UseStatusServer) {
                _webServer = new WebServer(Globals.Settings);
                _webServer.Start(Globals.Settings.StatusPort);
                if (_backupRunning) {
                    _webServer.CurrentBackupTask = Globals.BackupManager.BackupTask;
                }
            }
        }

        /// <summary>
        /// One node for each job with logs, below it one node for each run; the LogManager only
        /// reads the name of the Setting it is given.
        /// </summary>
        private void FillLogs() {
            var selected = tvLogs.SelectedNode != null ? tvLogs.SelectedNode.FullPath : null;
            tvLogs.BeginUpdate();
            // Mono keeps a removed node selected through Nodes.Clear(), so the selection is let go
            // first and only set again on a run that is still there.
            tvLogs.SelectedNode = null;
            tvLogs.Nodes.Clear();
            foreach (var name in Globals.BackupManager.LogManager.GetSettingNames()) {
                var settingNode = tvLogs.Nodes.Add(name);
                foreach (var startKey in Globals.BackupManager.LogManager.GetStartKeys(new Setting(name))) {
                    var runNode = settingNode.Nodes.Add(startKey);
                    if (runNode.FullPath == selected) {
                        tvLogs.SelectedNode = runNode;
                    }
                }
                settingNode.Expand();
            }
            tvLogs.EndUpdate();
            ShowLog();
        }

        private void ShowLog() {
            var runNode = tvLogs.SelectedNode;
            lstLog.BeginUpdate();
            lstLog.Items.Clear();
            if (runNode != null && runNode.Parent != null) {
                var log = Globals.BackupManager.LogManager.GetLog(new Setting(runNode.Parent.Text), runNode.Text);
                lstLog.Items.AddRange(log.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            lstLog.EndUpdate();
        }

        private void tvLogs_AfterSelect(object sender, TreeViewEventArgs e) {
            ShowLog();
        }

        private void btnDeleteLog_Click(object sender, EventArgs e) {
            var runNode = tvLogs.SelectedNode;
            if (runNode == null || runNode.Parent == null) {
                return;
            }
            Globals.BackupManager.LogManager.RemoveLog(new Setting(runNode.Parent.Text), runNode.Text);
            FillLogs();
        }
    }
}
