namespace PribeZa.Forms {
    partial class FrmSettings {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
private void InitializeComponent() {
this.components = new System.ComponentModel.Container();
System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSettings));
this.cbSettings = new System.Windows.Forms.ComboBox();
this.label1 = new System.Windows.Forms.Label();
this.treeSelected = new System.Windows.Forms.TreeView();
this.treeImageList = new System.Windows.Forms.ImageList(this.components);
this.label2 = new System.Windows.Forms.Label();
this.label3 = new System.Windows.Forms.Label();
this.txtTargetDir = new System.Windows.Forms.TextBox();
this.folderSelect = new System.Windows.Forms.FolderBrowserDialog();
this.label4 = new System.Windows.Forms.Label();
this.cbTime = new System.Windows.Forms.ComboBox();
this.label5 = new System.Windows.Forms.Label();
this.cbWait = new System.Windows.Forms.ComboBox();
this.btnSave = new System.Windows.Forms.Button();
this.btnDelete = new System.Windows.Forms.Button();
this.btnClose = new System.Windows.Forms.Button();
this.nudGenerations = new System.Windows.Forms.NumericUpDown();
this.label6 = new System.Windows.Forms.Label();
this.label7 = new System.Windows.Forms.Label();
this.cboLogLevel = new System.Windows.Forms.ComboBox();
this.btnNew = new System.Windows.Forms.Button();
this.chbReScan = new System.Windows.Forms.CheckBox();
this.chkSaveLog = new System.Windows.Forms.CheckBox();
this.chkNotInMemory = new System.Windows.Forms.CheckBox();
this.lblTimeInfo = new System.Windows.Forms.Label();
this.label8 = new System.Windows.Forms.Label();
this.txtServerName = new System.Windows.Forms.TextBox();
this.btnServerAdd = new System.Windows.Forms.Button();
this.label9 = new System.Windows.Forms.Label();
this.label10 = new System.Windows.Forms.Label();
this.chkUseServer = new System.Windows.Forms.CheckBox();
this.txtPort = new System.Windows.Forms.TextBox();
this.chkCache = new System.Windows.Forms.CheckBox();
((System.ComponentModel.ISupportInitialize)(this.nudGenerations)).BeginInit();
this.SuspendLayout();
// 
// cbSettings
// 
this.cbSettings.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
this.cbSettings.FormattingEnabled = true;
resources.ApplyResources(this.cbSettings, "cbSettings");
this.cbSettings.Name = "cbSettings";
this.cbSettings.SelectedIndexChanged += new System.EventHandler(this.cbSettings_SelectedIndexChanged);
// 
// label1
// 
resources.ApplyResources(this.label1, "label1");
this.label1.Name = "label1";
// 
// treeSelected
// 
this.treeSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this.treeSelected.CheckBoxes = true;
resources.ApplyResources(this.treeSelected, "treeSelected");
this.treeSelected.ImageList = this.treeImageList;
this.treeSelected.Name = "treeSelected";
this.treeSelected.TabStop = false;
this.treeSelected.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeSelected_BeforeCheck);
this.treeSelected.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeSelected_BeforeCollapse);
this.treeSelected.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeSelected_BeforeExpand);
this.treeSelected.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeSelected_AfterExpand);
this.treeSelected.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeSelected_NodeMouseDoubleClick);
// 
// treeImageList
// 
this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
this.treeImageList.Images.SetKeyName(0, "document.ico");
this.treeImageList.Images.SetKeyName(1, "folder.ico");
this.treeImageList.Images.SetKeyName(2, "openfolder.ico");
this.treeImageList.Images.SetKeyName(3, "server.ico");
// 
// label2
// 
resources.ApplyResources(this.label2, "label2");
this.label2.Name = "label2";
// 
// label3
// 
resources.ApplyResources(this.label3, "label3");
this.label3.Name = "label3";
// 
// txtTargetDir
// 
this.txtTargetDir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
resources.ApplyResources(this.txtTargetDir, "txtTargetDir");
this.txtTargetDir.Name = "txtTargetDir";
this.txtTargetDir.ReadOnly = true;
this.txtTargetDir.TabStop = false;
this.txtTargetDir.Click += new System.EventHandler(this.txtTargetDir_Click);
// 
// folderSelect
// 
this.folderSelect.RootFolder = System.Environment.SpecialFolder.MyComputer;
resources.ApplyResources(this.folderSelect, "folderSelect");
// 
// label4
// 
resources.ApplyResources(this.label4, "label4");
this.label4.Name = "label4";
// 
// cbTime
// 
this.cbTime.DisplayMember = "0";
this.cbTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.cbTime.FormattingEnabled = true;
this.cbTime.Items.AddRange(new object[] {
resources.GetString("cbTime.Items"),
resources.GetString("cbTime.Items1"),
resources.GetString("cbTime.Items2"),
resources.GetString("cbTime.Items3"),
resources.GetString("cbTime.Items4"),
resources.GetString("cbTime.Items5"),
resources.GetString("cbTime.Items6"),
resources.GetString("cbTime.Items7"),
resources.GetString("cbTime.Items8"),
resources.GetString("cbTime.Items9"),
resources.GetString("cbTime.Items10"),
resources.GetString("cbTime.Items11"),
resources.GetString("cbTime.Items12"),
resources.GetString("cbTime.Items13"),
resources.GetString("cbTime.Items14"),
resources.GetString("cbTime.Items15"),
resources.GetString("cbTime.Items16"),
resources.GetString("cbTime.Items17"),
resources.GetString("cbTime.Items18"),
resources.GetString("cbTime.Items19"),
resources.GetString("cbTime.Items20"),
resources.GetString("cbTime.Items21"),
resources.GetString("cbTime.Items22"),
resources.GetString("cbTime.Items23")});
resources.ApplyResources(this.cbTime, "cbTime");
this.cbTime.Name = "cbTime";
this.cbTime.SelectedIndexChanged += new System.EventHandler(this.cbTime_SelectedIndexChanged);
// 
// label5
// 
resources.ApplyResources(this.label5, "label5");
this.label5.Name = "label5";
// 
// cbWait
// 
this.cbWait.DisplayMember = "4";
this.cbWait.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.cbWait.FormattingEnabled = true;
this.cbWait.Items.AddRange(new object[] {
resources.GetString("cbWait.Items"),
resources.GetString("cbWait.Items1"),
resources.GetString("cbWait.Items2"),
resources.GetString("cbWait.Items3"),
resources.GetString("cbWait.Items4"),
resources.GetString("cbWait.Items5")});
resources.ApplyResources(this.cbWait, "cbWait");
this.cbWait.Name = "cbWait";
this.cbWait.SelectedIndexChanged += new System.EventHandler(this.cbWait_SelectedIndexChanged);
// 
// btnSave
// 
resources.ApplyResources(this.btnSave, "btnSave");
this.btnSave.Name = "btnSave";
this.btnSave.UseVisualStyleBackColor = true;
this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
// 
// btnDelete
// 
resources.ApplyResources(this.btnDelete, "btnDelete");
this.btnDelete.Name = "btnDelete";
this.btnDelete.UseVisualStyleBackColor = true;
this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
// 
// btnClose
// 
this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
resources.ApplyResources(this.btnClose, "btnClose");
this.btnClose.Name = "btnClose";
this.btnClose.UseVisualStyleBackColor = true;
this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
// 
// nudGenerations
// 
this.nudGenerations.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
resources.ApplyResources(this.nudGenerations, "nudGenerations");
this.nudGenerations.Maximum = new decimal(new int[] {
168,
0,
0,
0});
this.nudGenerations.Minimum = new decimal(new int[] {
5,
0,
0,
0});
this.nudGenerations.Name = "nudGenerations";
this.nudGenerations.Value = new decimal(new int[] {
5,
0,
0,
0});
// 
// label6
// 
resources.ApplyResources(this.label6, "label6");
this.label6.Name = "label6";
// 
// label7
// 
resources.ApplyResources(this.label7, "label7");
this.label7.Name = "label7";
// 
// cboLogLevel
// 
this.cboLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.cboLogLevel.FormattingEnabled = true;
this.cboLogLevel.Items.AddRange(new object[] {
resources.GetString("cboLogLevel.Items"),
resources.GetString("cboLogLevel.Items1"),
resources.GetString("cboLogLevel.Items2"),
resources.GetString("cboLogLevel.Items3")});
resources.ApplyResources(this.cboLogLevel, "cboLogLevel");
this.cboLogLevel.Name = "cboLogLevel";
// 
// btnNew
// 
resources.ApplyResources(this.btnNew, "btnNew");
this.btnNew.Name = "btnNew";
this.btnNew.UseVisualStyleBackColor = true;
this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
// 
// chbReScan
// 
resources.ApplyResources(this.chbReScan, "chbReScan");
this.chbReScan.Name = "chbReScan";
this.chbReScan.TabStop = false;
this.chbReScan.UseVisualStyleBackColor = true;
// 
// chkSaveLog
// 
resources.ApplyResources(this.chkSaveLog, "chkSaveLog");
this.chkSaveLog.Name = "chkSaveLog";
this.chkSaveLog.UseVisualStyleBackColor = true;
this.chkSaveLog.CheckedChanged += new System.EventHandler(this.chkSaveLog_CheckedChanged);
// 
// chkNotInMemory
// 
resources.ApplyResources(this.chkNotInMemory, "chkNotInMemory");
this.chkNotInMemory.Name = "chkNotInMemory";
this.chkNotInMemory.UseVisualStyleBackColor = true;
// 
// lblTimeInfo
// 
resources.ApplyResources(this.lblTimeInfo, "lblTimeInfo");
this.lblTimeInfo.Name = "lblTimeInfo";
// 
// label8
// 
resources.ApplyResources(this.label8, "label8");
this.label8.Name = "label8";
// 
// txtServerName
// 
resources.ApplyResources(this.txtServerName, "txtServerName");
this.txtServerName.Name = "txtServerName";
// 
// btnServerAdd
// 
resources.ApplyResources(this.btnServerAdd, "btnServerAdd");
this.btnServerAdd.Name = "btnServerAdd";
this.btnServerAdd.UseVisualStyleBackColor = true;
this.btnServerAdd.Click += new System.EventHandler(this.btnServerAdd_Click);
// 
// label9
// 
resources.ApplyResources(this.label9, "label9");
this.label9.Name = "label9";
// 
// label10
// 
resources.ApplyResources(this.label10, "label10");
this.label10.Name = "label10";
// 
// chkUseServer
// 
resources.ApplyResources(this.chkUseServer, "chkUseServer");
this.chkUseServer.Name = "chkUseServer";
this.chkUseServer.UseVisualStyleBackColor = true;
// 
// txtPort
// 
resources.ApplyResources(this.txtPort, "txtPort");
this.txtPort.Name = "txtPort";
// 
// chkCache
// 
resources.ApplyResources(this.chkCache, "chkCache");
this.chkCache.Checked = true;
this.chkCache.CheckState = System.Windows.Forms.CheckState.Checked;
this.chkCache.Name = "chkCache";
this.chkCache.UseVisualStyleBackColor = true;
// 
// FrmSettings
// 
resources.ApplyResources(this, "$this");
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.CancelButton = this.btnClose;
this.Controls.Add(this.chkCache);
this.Controls.Add(this.txtPort);
this.Controls.Add(this.chkUseServer);
this.Controls.Add(this.label10);
this.Controls.Add(this.label9);
this.Controls.Add(this.btnServerAdd);
this.Controls.Add(this.txtServerName);
this.Controls.Add(this.label8);
this.Controls.Add(this.lblTimeInfo);
this.Controls.Add(this.chkNotInMemory);
this.Controls.Add(this.chkSaveLog);
this.Controls.Add(this.chbReScan);
this.Controls.Add(this.btnNew);
this.Controls.Add(this.cboLogLevel);
this.Controls.Add(this.label7);
this.Controls.Add(this.label6);
this.Controls.Add(this.nudGenerations);
this.Controls.Add(this.btnClose);
this.Controls.Add(this.btnDelete);
this.Controls.Add(this.btnSave);
this.Controls.Add(this.cbWait);
this.Controls.Add(this.label5);
this.Controls.Add(this.cbTime);
this.Controls.Add(this.label4);
this.Controls.Add(this.txtTargetDir);
this.Controls.Add(this.label3);
this.Controls.Add(this.label2);
this.Controls.Add(this.treeSelected);
this.Controls.Add(this.label1);
this.Controls.Add(this.cbSettings);
this.MaximizeBox = false;
this.MinimizeBox = false;
this.Name = "FrmSettings";
this.ShowIcon = false;
this.ShowInTaskbar = false;
this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmSettings_FormClosing);
this.Load += new System.EventHandler(this.FrmSettings_Load);
this.Resize += new System.EventHandler(this.FrmSettings_Resize);
((System.ComponentModel.ISupportInitialize)(this.nudGenerations)).EndInit();
this.ResumeLayout(false);
this.PerformLayout();
}
        #endregion

        private System.Windows.Forms.ComboBox cbSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView treeSelected;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtTargetDir;
        private System.Windows.Forms.FolderBrowserDialog folderSelect;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbWait;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ImageList treeImageList;
        private System.Windows.Forms.NumericUpDown nudGenerations;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cboLogLevel;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.CheckBox chbReScan;
        private System.Windows.Forms.CheckBox chkSaveLog;
        private System.Windows.Forms.CheckBox chkNotInMemory;
        private System.Windows.Forms.Label lblTimeInfo;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.Button btnServerAdd;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox chkUseServer;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.CheckBox chkCache;
    }
}
