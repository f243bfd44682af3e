/*
 * Edits named settings: which folders, files and servers are checked in a tree, a target folder, a
 * start hour and repeat interval, a generation count, and log and cache options. Settings are
 * saved, deleted and created through Globals.Settings, and the tree is filled and scanned on
 * demand through Globals.SelectableFolder. The flag _byMySelf is shared by all handlers. It is set
 * around every change the form makes itself, so the resize, selection and check handlers ignore
 * those changes. Load fills the tree before FillForm applies a setting's checks to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PribeZa.Tools;
using System.IO;

namespace PribeZa.Forms
{
    public partial class FrmSettings : Form {
        /// <summary>
        /// True while the form changes its own controls; FrmSettings_Resize,
        /// cbSettings_SelectedIndexChanged and treeSelected_BeforeCheck return early while it is
        /// set, and each setter clears it again.
        /// </summary>
        private bool _byMySelf;
        /// <summary>
        /// Gap between the tree's right edge and the form's width, taken from the designer layout
        /// once; ResizeControls keeps it constant.
        /// </summary>
        int _deltaWidth;
        int _deltaHeight;
        private bool _isServiceSetup;

        public FrmSettings() {
            InitializeComponent();
            // Close saves in its Click handler and closes the form there: with a DialogResult the
            // button would let Mono raise FormClosing (which reloads the settings) before Click.
            btnClose.DialogResult = DialogResult.None;
            // Measured before any stored size is applied, so the gaps come from the designer
            // layout.
            _deltaHeight = Height - treeSelected.Top - treeSelected.Height;
            _deltaWidth = Width - treeSelected.Left - treeSelected.Width;
            // A stored height of zero means no size has been saved yet, so the designer size is
            // recorded. Otherwise the flag stops FrmSettings_Resize from storing a half-applied
            // size after Height is set but before Width.
            if (Globals.Settings.SettingHeight == 0) {
                Globals.Settings.SettingHeight = Height;
                Globals.Settings.SettingWidth = Width;
            } else {
                _byMySelf = true;
                Height = Globals.Settings.SettingHeight;
                Width = Globals.Settings.SettingWidth;
                ResizeControls();
                _byMySelf = false;
            }
        }

        /// <summary>
        /// Picks the first entry's value as the name to select; with no entries it passes "", so
        /// nothing is selected and FillForm shows defaults.
        /// </summary>
        private void FrmSettings_Load(object sender, EventArgs e) {
            Globals.SelectableFolder.ReScanFolder();
            Globals.SelectableFolder.FillTree(treeSelected);
            var names = Globals.Settings.SettingNames;
            var current = names.Count > 0 ? names.Values[0] : "";
            FillSettings(current);
            FillForm();
        }

        /// <summary>
        /// Calls Globals.LoadSettings, so changes to Globals.Settings that Globals.SaveSettings has
        /// not written are replaced by the stored state.
        /// </summary>
        private void FrmSettings_FormClosing(object sender, FormClosingEventArgs e) {
            Globals.LoadSettings();
            treeSelected.Nodes.Clear();
        }

        /// <summary>
        /// Checks run in order: a name, a target containing a backslash, then a target drive that
        /// is NTFS with at least 50 MiB (52,428,800 bytes) free. Any exception from the drive
        /// lookup also counts as unsuitable. FillSettings runs even when SaveSetting reports a
        /// missing selection.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(cbSettings.Text)) {
                MessageBox.Show(ResManager.Str("MsgNameMissing"), ResManager.Str("MsgNameMissingTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                cbSettings.Focus();
                return;
            }
            if (txtTargetDir.Text.IndexOf("\\") < 0) {
                MessageBox.Show(ResManager.Str("MsgZielordnerMissing"), ResManager.Str("MsgZielordnerMissingTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtTargetDir.Focus();
                return;
            }
            var unsuitable = false;
            try {
                var targetDirInfo = new DirectoryInfo(txtTargetDir.Text);
                var drive = new DriveInfo(targetDirInfo.Root.FullName);
                if (drive.AvailableFreeSpace < 50L * 1024 * 1024) {
                    unsuitable = true;
                }
                if (drive.DriveFormat != "NTFS") {
                    unsuitable = true;
                }
            }
            catch {
                unsuitable = true;
            }
            if (unsuitable) {
                MessageBox.Show(ResManager.Str("MsgZielordnerNichtGeeignet"), ResManager.Str("MsgZielordnerNichtGeeignetTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtTargetDir.Focus();
                return;
            }
            // The start hour and interval are parsed from the item texts, and the log level is
            // passed as the combo index.
            if (!Globals.Settings.SaveSetting(cbSettings.Text, treeSelected, txtTargetDir.Text, int.Parse(cbTime.SelectedItem.ToString()),
                        int.Parse(cbWait.SelectedItem.ToString()), (int)nudGenerations.Value, cboLogLevel.SelectedIndex,
                        chkSaveLog.Checked, chkNotInMemory.Checked, chkCache.Checked)) {
                MessageBox.Show(ResManager.Str("MsgSelectionMissing"), ResManager.Str("MsgSelectionMissingTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            FillSettings(cbSettings.Text);
        }

        /// <summary>
        /// Only a non-empty name is deleted; if DeleteSetting returns false, the form is left
        /// unchanged.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(cbSettings.Text)) {
              if (Globals.Settings.DeleteSetting(cbSettings.Text)) {
                cbSettings.Text = "";
                var names = Globals.Settings.SettingNames;
                var current = names.Count > 0 ? names.Values[0] : "";
                FillSettings(current);
                  FillForm();
              }
            }
        }

        /// <summary>
        /// With an empty name, FillSettings selects nothing, so FillForm loads the defaults.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e) {
            cbSettings.Text = "";
            FillSettings("");
            FillForm();
            cbSettings.Focus();
        }

        private void cbSettings_SelectedIndexChanged(object sender, EventArgs e) {
            if (!_byMySelf) {
                FillForm();
            }
        }

        /// <summary>
        /// Text starting with '&lt;' is not used as the dialog's start path; cancelling the dialog
        /// keeps the current text.
        /// </summary>
        private void txtTargetDir_Click(object sender, EventArgs e) {
            folderSelect.Description = ResManager.Str("ZielpfadEingeben");
            if (txtTargetDir.Text.IndexOf("<") != 0) {
                folderSelect.SelectedPath = txtTargetDir.Text;
            }
            var result = folderSelect.ShowDialog();
            if (result.Equals(DialogResult.OK)) {
              txtTargetDir.Text = folderSelect.SelectedPath;
            }

        }

        /// <summary>
        /// Image indexes follow the image list: 0 document, 1 closed folder, 2 open folder, 3
        /// server. If rescan is unchecked, each child folder whose Name is not "True" is scanned
        /// one level ahead.
        /// </summary>
        private void treeSelected_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            treeSelected.Cursor = Cursors.WaitCursor;
            if (e.Node.ImageIndex == 1) {  // Folder (closed)
                _byMySelf = true;
                if (chbReScan.Checked) {
                    Globals.SelectableFolder.ScanThisFolder(e.Node, true);
                }
                else {
                    foreach (TreeNode tn in e.Node.Nodes) {
                        if (tn.Name != true.ToString()) {  // scanned
                            if (tn.ImageIndex == 1 || tn.ImageIndex == 2) {  // Folder closed oder open
                                Globals.SelectableFolder.ScanThisFolder(tn, false);
                            }
                        }
                    }
                }
                _byMySelf = false;
            }
            // Swaps to the open-folder icon; treeSelected_BeforeCollapse swaps it back.
            if (e.Node.ImageIndex == 1) {
                e.Node.ImageIndex = 2;
                e.Node.SelectedImageIndex = 2;
            }
        }

        private void treeSelected_AfterExpand(object sender, TreeViewEventArgs e) {
            treeSelected.Cursor = Cursors.Default;
        }

        private void treeSelected_BeforeCollapse(object sender, TreeViewCancelEventArgs e) {
            if (e.Node.ImageIndex == 2) {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }

        /// <summary>
        /// Only a childless folder or server is scanned, never a file. It expands only if the scan
        /// added nodes.
        /// </summary>
        private void treeSelected_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
            if (e.Node.Nodes.Count == 0 && e.Node.ImageIndex > 0) {
                treeSelected.Cursor = Cursors.WaitCursor;
                _byMySelf = true;
                if (e.Node.ImageIndex == 3) {      // Server
                    Globals.SelectableFolder.ScanThisServer(e.Node);
                }
                else {
                    Globals.SelectableFolder.ScanThisFolder(e.Node, true);
                }
                _byMySelf = false;
                if (e.Node.Nodes.Count > 0) {
                    e.Node.Expand();
                }
                treeSelected.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Servers cannot be checked. e.Node.Checked still holds the old state, so checking a
        /// folder checks its whole subtree and unchecking it clears the subtree. Files toggle
        /// alone.
        /// </summary>
        private void treeSelected_BeforeCheck(object sender, TreeViewCancelEventArgs e) {
            if (_byMySelf) {
                return;
            }
            if (e.Node.ImageIndex == 3) {
                e.Cancel = true;
            }
            else {
                if (e.Node.ImageIndex != 0) {  // kein File
                    _byMySelf = true;
                    if (e.Node.Checked) {
                        UnCheckAllSubNodes(e.Node);
                    }
                    else {
                        CheckAllSubNodes(e.Node);
                    }
                    _byMySelf = false;
                }
            }
        }

        /// <summary>
        /// The not-in-memory option is only available while logging to disk.
        /// </summary>
        private void chkSaveLog_CheckedChanged(object sender, EventArgs e) {
            chkNotInMemory.Enabled = chkSaveLog.Checked;
        }

        private void cbTime_SelectedIndexChanged(object sender, EventArgs e) {
            FillInfoLabel();
        }

        private void cbWait_SelectedIndexChanged(object sender, EventArgs e) {
            FillInfoLabel();
        }

        /// <summary>
        /// A resize by the user stretches the tree and stores the size in Globals.Settings for the
        /// next time the form opens.
        /// </summary>
        private void FrmSettings_Resize(object sender, EventArgs e) {
            if (_byMySelf) {
                return;
            }
            ResizeControls();
            Globals.Settings.SettingHeight = Height;
            Globals.Settings.SettingWidth = Width;
        }

        /// <summary>
        /// Read by ServiceSetup during each FillForm, so it must be set before Load to affect the
        /// first fill.
        /// </summary>
        public bool IsServiceSetup {
            get {
                return _isServiceSetup;
            }
            set {
                _isServiceSetup = value;
            }
        }

        /// <summary>
        /// Runs after FillForm has loaded values, so it overrides them and locks both boxes.
        /// </summary>
        private void ServiceSetup() {
            if (IsServiceSetup)
			{
                chkSaveLog.Checked = true;
                chkSaveLog.Enabled = false;
                chkNotInMemory.Checked = true;
                chkNotInMemory.Enabled = false;
			}
        }

        /// <summary>
        /// Clears the node and all of its descendants, depth first.
        /// </summary>
        private void UncheckTreeNode(TreeNode tn) {
            tn.Checked = false;
            foreach (TreeNode tn1 in tn.Nodes) {
                UncheckTreeNode(tn1);
            }
        }

        /// <summary>
        /// Rebuilds the list from the setting keys and selects the key equal to current. If none
        /// matches, SelectedIndex stays -1 after Clear. The flag keeps the rebuild from reloading
        /// the form.
        /// </summary>
        private void FillSettings(string current) {
            _byMySelf = true;
            var names = Globals.Settings.SettingNames;
            cbSettings.Items.Clear();
            foreach (var key in names.Keys) {
                cbSettings.Items.Add(key);
                if (key.Equals(current)) {
                    cbSettings.SelectedIndex = cbSettings.Items.Count - 1;
                }
            }
            _byMySelf = false;
        }

        /// <summary>
        /// SelectedIndex below zero means a new setting and loads the defaults; otherwise the named
        /// setting is loaded.
        /// </summary>
        private void FillForm() {
            _byMySelf = true;
            if (cbSettings.SelectedIndex < 0) {
                cbTime.SelectedIndex = 0;
                cbWait.SelectedIndex = 2;
                // 5 * 7 + 7 = 42, within the 5 to 168 range of nudGenerations.
                nudGenerations.Value = 5 * 7 + 7;
                treeSelected.CollapseAll();
                foreach (TreeNode tn in treeSelected.Nodes) {
                    UncheckTreeNode(tn);
                }
                txtTargetDir.Text = ResManager.Str("HierklickenfürAuswahl");
                treeSelected.Enabled = true;
                txtTargetDir.Enabled = true;
                cboLogLevel.SelectedIndex = 0;
                chkSaveLog.Checked = false;
                chkNotInMemory.Checked = false;
                chkNotInMemory.Enabled = false;
                chkCache.Checked = true;
            }
            else {
                var setting = Globals.Settings.Setting(cbSettings.Text);
                txtTargetDir.Text = setting.TargetFolder;
                nudGenerations.Value = setting.Generations;
                // Checks the setting's saved nodes, then FillTree rebuilds the tree view from the
                // selectable folders.
                setting.CheckTreeView(treeSelected, Globals.SelectableFolder);
                Globals.SelectableFolder.FillTree(treeSelected);
                // Matched by text; if no item matches, the previous selection stays.
                foreach (var item in cbTime.Items) {
                    if (item.ToString() == setting.StartHour.ToString()) {
                        cbTime.SelectedItem = item;
                        break;
                    }
                }
                foreach (var item in cbWait.Items) {
                    if (item.ToString() == setting.WaitHour.ToString()) {
                        cbWait.SelectedItem = item;
                        break;
                    }
                }
                cboLogLevel.SelectedIndex = (int)setting.LogLevel;
                chkSaveLog.Checked = setting.LogToDisk;
                // Set here directly because chkSaveLog_CheckedChanged fires only when Checked
                // actually changes.
                chkNotInMemory.Enabled = chkSaveLog.Checked;
                chkNotInMemory.Checked = setting.LogNotInMemory;
                chkCache.Checked = setting.Cache;
            }
            FillInfoLabel();
            ServiceSetup();
            // The status-server fields are global, not per setting, so they are filled outside the
            // setting branches.
            _byMySelf = false;
            chkUseServer.Checked = Globals.Settings.UseStatusServer;
            txtPort.Text = Globals.Settings.StatusPort.ToString();
        }

        /// <summary>
        /// The caller sets _byMySelf, so the BeforeCheck raised by each node here returns early.
        /// </summary>
        private void CheckAllSubNodes(TreeNode node) {
            foreach (TreeNode tn in node.Nodes) {
                tn.Checked = true;
                if (tn.Nodes.Count > 0) {
                    CheckAllSubNodes(tn);
                }
            }
        }

        private void UnCheckAllSubNodes(TreeNode node) {
            foreach (TreeNode tn in node.Nodes) {
                tn.Checked = false;
                if (tn.Nodes.Count > 0) {
                    UnCheckAllSubNodes(tn);
                }
            }
        }

        /// <summary>
        /// Uses the start combo's index as the hour and steps by the interval, wrapping past 23.
        /// Example: start 22, interval 6 gives "22:00; 4:00; 10:00; 16:00", then the next hour is
        /// 22 again and the loop ends.
        /// </summary>
        private void FillInfoLabel() {
            if (cbTime.SelectedIndex < 0 || cbWait.SelectedIndex < 0) {
                lblTimeInfo.Text = "";
                return;
            }
            var StartHour = cbTime.SelectedIndex;
            var WaitHour = int.Parse(cbWait.Text);
            var Hour = StartHour;
            var Info = "";
            do {
                Info += (Info != "" ? "; " : "") + string.Format("{0}:00", Hour);
                Hour = Hour + WaitHour;
                if (Hour > 23) {
                    Hour = Hour - 24;
                }
            } while (Hour != StartHour);
            lblTimeInfo.Text = Info;
        }

        /// <summary>
        /// Keeps the gaps measured in the constructor as the form grows or shrinks.
        /// </summary>
        private void ResizeControls() {
            treeSelected.Width = Width - _deltaWidth - treeSelected.Left;
            treeSelected.Height = Height - _deltaHeight - treeSelected.Top;
        }

        /// <summary>
        /// Needs a leading "\\" and keeps only the first path segment, uppercased: "\\srv01\share"
        /// becomes "\\SRV01". The tree is then rescanned and refilled.
        /// </summary>
        private void btnServerAdd_Click(object sender, EventArgs e) {
            if (!txtServerName.Text.StartsWith("\\\\")) {
                MessageBox.Show(ResManager.Str("MsgWrongNetPath"), ResManager.Str("MsgWrongNetPathTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtServerName.Focus();
                return;
            }
            var computer = txtServerName.Text.Substring(2);
            var computerParts = computer.Split('\\');
            txtServerName.Text = "\\\\" + computerParts[0].ToUpper();
            Globals.SelectableFolder.AddComputer(txtServerName.Text);
            Globals.SelectableFolder.ReScanFolder();
            Globals.SelectableFolder.FillTree(treeSelected);
        }

        /// <summary>
        /// The port is stored only if the text parses; otherwise the previous port stays. Closing
        /// afterwards raises FormClosing, which reloads the settings just saved.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e) {
            Globals.Settings.UseStatusServer = chkUseServer.Checked;
            int port = 4242;
            if (int.TryParse(txtPort.Text, out port))
            {
                Globals.Settings.StatusPort = port;
            }
            Globals.SaveSettings();
            Close();
        }

   }
}
