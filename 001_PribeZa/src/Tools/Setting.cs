using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;// für SortedList

namespace PribeZa.Tools
{
    /// <summary>
    /// Holds one backup job. The XmlNode constructor reads it and SettingXml writes it, so both
    /// must agree on the element names.
    /// </summary>
    [Serializable]
    public class Setting
    {
        /// <summary>
        /// Name der Einstellung
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ziel-Ordner, wohin BackupTask sichern soll
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// Stunde zu der die Sicherung gestartet werden soll
        /// </summary>
        public int StartHour { get; set; }

        /// <summary>
        /// Wie viele Stunden nach dem StartHour es wiederholt werden soll
        /// </summary>
        public int WaitHour { get; set; }

        /// <summary>
        /// Wie ausführlich das Logging sein soll
        /// </summary>
        public Globals.LogLevel LogLevel { get; set; }

        /// <summary>
        /// Soll Log auf die Platte geschrieben werden
        /// </summary>
        public bool LogToDisk { get; set; }

        /// <summary>
        /// Nicht die im Speicher gehaltene Log anzeigen, später nur noch das von der Platte
        /// </summary>
        public bool LogNotInMemory { get; set; }

        /// <summary>
        /// Wie viele Generationen sollen vorgehalten werden, wenn ZEIT_NAME gewählt ist
        /// </summary>
        public int Generations { get; set; }

        /// <summary>
        /// Die gefundenen Daten sollen gespeichert werden. Das Einlesen dauert ein Weile und daher kann man
        /// durch -FALSE- hier das wieder ausschalten.
        /// </summary>
        public bool Cache { get; set; }

        /// <summary>
        /// Diese Einstellung hat schon einmal ausgeführt
        /// </summary>
        public bool HasBeenRunned { get; set; }

        /// <summary>
        /// Liste aller ausgewählten Ordner, bool true = ausgewählt
        /// </summary>
        public SortedList<string, bool> SelectedFolder { get; set; }

        /// <summary>
        /// Liste aller ausgewählten Dateien, bool true = ausgewählt
        /// </summary>
        public SortedList<string, bool> SelectedFiles { get; set; }

        /// <summary>
        /// Erzeugt eine neue Setting mit dem Namen
        /// </summary>
        /// <param name="name">Name der Setting</param>
        public Setting(string name)
        {
            // Only the name is set here. StartHour, WaitHour, Generations and TargetFolder keep
            // their defaults (0 and null) until the caller assigns them.
            this.Name = name;
            this.HasBeenRunned = false;
            this.LogLevel = Globals.LogLevel.None;
            this.LogToDisk = false;
            this.LogNotInMemory = false;
            // Caching is on unless switched off. The XML constructor uses the same default when
            // the Cache element is missing.
            this.Cache = true;
            this.SelectedFolder = new SortedList<string, bool>();
            this.SelectedFiles = new SortedList<string, bool>();
        }

        /// <summary>
        /// Erzeugt eine neue Einstellung aus der Configdatei
        /// </summary>
        /// <param name="setting">XMLknoten aus der Config-Datei</param>
        public Setting(XmlNode setting)
        {
            // Create the lists before parsing, so a file with no Directories or Files element
            // still gives empty lists rather than null.
            this.SelectedFolder = new SortedList<string, bool>();
            this.SelectedFiles = new SortedList<string, bool>();
            this.HasBeenRunned = false;
            // Every element except Cache is required. A missing node throws a
            // NullReferenceException, and a malformed number or bool throws a FormatException.
            this.Name = setting.SelectSingleNode("Name").InnerText;
            this.TargetFolder = setting.SelectSingleNode("TargetFolder").InnerText;
            this.StartHour = int.Parse(setting.SelectSingleNode("StartHour").InnerText);
            this.WaitHour = int.Parse(setting.SelectSingleNode("WaitHour").InnerText);
            // LogLevel is stored as the enum's integer value, matching the (int) cast in
            // SettingXml.
            this.LogLevel = (Globals.LogLevel)int.Parse(setting.SelectSingleNode("LogLevel").InnerText);
            this.LogToDisk = bool.Parse(setting.SelectSingleNode("LogToDisk").InnerText);
            this.LogNotInMemory = bool.Parse(setting.SelectSingleNode("LogNotInMemory").InnerText);
            this.Generations = int.Parse(setting.SelectSingleNode("Generations").InnerText);
            // Cache may be absent from the XML, so it is optional and defaults to true.
            if (setting.SelectSingleNode("Cache") != null)
                this.Cache = bool.Parse(setting.SelectSingleNode("Cache").InnerText);
            else
                this.Cache = true;
           // SortedList.Add throws on a duplicate path, so a file listing the same folder twice
           // cannot be loaded.
           foreach(XmlNode xn in setting.SelectNodes("Directories/Folder"))
           {
               this.SelectedFolder.Add(xn.InnerText, bool.Parse(xn.Attributes["selected"].InnerText));
           }
           foreach (XmlNode xn in setting.SelectNodes("Files/File"))
           {
               this.SelectedFiles.Add(xn.InnerText, bool.Parse(xn.Attributes["selected"].InnerText));
           }

        }

        /// <summary>
        /// Builds the XML by replacing placeholders in the text. Name, target folder and paths go
        /// inside CDATA, so characters like &amp; or &lt; in them need no escaping.
        /// </summary>
        public string SettingXml
        {
            get
            {
                // The bools are written with ToString() as "True" or "False", which bool.Parse
                // reads back.
                return
@"<Setting>
    <Name><![CDATA[{NAME}]]></Name>
    <TargetFolder><![CDATA[{TARGETFOLDER}]]></TargetFolder>
    <StartHour>{STARTHOUR}</StartHour>
    <WaitHour>{WAITHOUR}</WaitHour>
    <LogLevel>{LOGLEVEL}</LogLevel>
    <LogToDisk>{LOGTODISK}</LogToDisk>
    <LogNotInMemory>{LOGNOTINMEMORY}</LogNotInMemory>
    <Generations>{GENERATIONS}</Generations>
    <Cache>{CACHE}</Cache>
    <Directories>
        {FOLDER}
    </Directories>
    <Files>
        {FILES}
    </Files>
</Setting>".Replace("{NAME}", this.Name)
.Replace("{TARGETFOLDER}", this.TargetFolder)
.Replace("{STARTHOUR}", this.StartHour.ToString())
.Replace("{WAITHOUR}", this.WaitHour.ToString())
.Replace("{LOGLEVEL}", ((int)this.LogLevel).ToString())
.Replace("{LOGTODISK}", this.LogToDisk.ToString())
.Replace("{LOGNOTINMEMORY}", this.LogNotInMemory.ToString())
.Replace("{GENERATIONS}", this.Generations.ToString())
.Replace("{FOLDER}", this.SettingFolderXml)
.Replace("{FILES}", this.SettingFilesXml)
.Replace("{CACHE}", this.Cache.ToString());
            }
        }

        /// <summary>
        /// One Folder line per entry, in the SortedList's key order. The constructor reads these
        /// back from Directories/Folder.
        /// </summary>
        public string SettingFolderXml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // An empty list gives an empty string, which leaves an empty Directories element.
                foreach (string s in this.SelectedFolder.Keys)
	            {
                    sb.AppendLine(
@"<Folder selected=""{SELECTED}""><![CDATA[{FOLDER}]]></Folder>"
                        .Replace("{FOLDER}",s)
                        .Replace("{SELECTED}",this.SelectedFolder[s].ToString())
)
;
	            }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same layout as SettingFolderXml, for the Files/File entries.
        /// </summary>
        public string SettingFilesXml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in this.SelectedFiles.Keys)
                {
                    sb.AppendLine(
@"<File selected=""{SELECTED}""><![CDATA[{FILE}]]></File>"
                        .Replace("{FILE}", s)
                        .Replace("{SELECTED}", this.SelectedFiles[s].ToString())
)
;
                }
                    return sb.ToString();
            }
        }

        /// <summary>
        /// Überprüft, ob eine Einstellung in der angegebenen Stunde laufen würde
        /// </summary>
        /// <param name="hour">Stunde, die überprüft werden soll</param>
        /// <returns>true, wenn läuft</returns>
        public bool CanRunNow(int hour)
        {
            // Wenn wir Start haben, laufen wir JETZT
            if (this.StartHour == hour)
                return true;

            // Sonst zählen wir das WaitHour dazu und gucken, ob wir schon vorbei an startHour sind
            int h = this.StartHour + this.WaitHour;
            // Wrap into the range 0 to 23. For example, StartHour 22 with WaitHour 6 gives 28,
            // which wraps to 4.
            if (h > 23)
                h -= 24;
            // Walks the cycle of run hours until it comes back to StartHour. For StartHour 22 and
            // WaitHour 6 the hours checked are 4, 10 and 16, and then 22 ends the loop. With
            // WaitHour 0 the loop is skipped, so only StartHour runs.
            while (h != this.StartHour)
            {
                if (h == hour)
                    return true;
                h += this.WaitHour;
                if (h > 23)
                    h -= 24;
            }
            // Wir sind wieder bei StartHour angekommen und es ist nicht vorgekommen, dass wir hier laufen würden.
            return false;
        }

        /// <summary>
        /// Sind in der Einstellung irgendwelche Ordner oder Dateien ausgewählt?
        /// </summary>
        public bool HasSelection
        {
            get
            {
                // Null checks are here because the list properties have public setters.
                if (this.SelectedFiles != null && this.SelectedFiles.Count > 0)
                    return true;
                if (this.SelectedFolder != null && this.SelectedFolder.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Scannt den TreeView und ermittelt die ausgewählten Dateien uns Ordner
        /// </summary>
        /// <param name="tv">TreeView mit den Daten</param>
        public void ScanTreeView(System.Windows.Forms.TreeView tv)
        {
            // Starts with new lists, so any selection that is not checked in the tree is dropped.
            this.SelectedFolder = new SortedList<string, bool>();
            this.SelectedFiles = new SortedList<string, bool>();
            foreach (System.Windows.Forms.TreeNode tn in tv.Nodes)
            {
                // Top-level nodes have no checked parent, so only checked roots get recorded.
                ScanTreeNode(tn, false);
            }
        }

        /// <summary>
        /// Stores only the changes to the tree's check state. A checked node under an unchecked
        /// parent is stored as true. An unchecked node under a checked parent is stored as false,
        /// as an exception. Nodes that match their parent are not stored.
        /// </summary>
        private void ScanTreeNode(System.Windows.Forms.TreeNode tn, bool checkedBefore)
        {
            if (checkedBefore)
            {
                if (!tn.Checked)
                {
                    // ImageIndex 0 marks a file node, and any other index marks a folder. Tag must
                    // hold the full path as a string.
                    if (tn.ImageIndex == 0)
                        this.SelectedFiles.Add((string)tn.Tag, false);
                    else
                        this.SelectedFolder.Add((string)tn.Tag, false);
                }
            }
            else
            {
                if (tn.Checked)
                    if (tn.ImageIndex == 0)
                        this.SelectedFiles.Add((string)tn.Tag, true);
                    else
                        this.SelectedFolder.Add((string)tn.Tag, true);
            }
            foreach (System.Windows.Forms.TreeNode subTn in tn.Nodes)
            {
                // Children are compared with this node's own check state, not with the state they
                // inherit.
                ScanTreeNode(subTn, tn.Checked);
            }
        }

        /// <summary>
        /// Stellt die gespeicherten Daten im TreeView ein
        /// </summary>
        /// <param name="tv">TreeView, in dem die Daten eingestellt werden sollen</param>
        public void CheckTreeView(System.Windows.Forms.TreeView tv, SelectableFolder sf)
        {
            // Clears all check marks first, so only the saved entries are applied.
            tv.CollapseAll();
            foreach (System.Windows.Forms.TreeNode tn in tv.Nodes)
            {
                UnCheckTreeNodes(tn);
            }

            // Folders are applied before files. Expanding a folder can load its children, so a
            // file node may only exist after its folder has been expanded.
            foreach (string s in this.SelectedFolder.Keys)
            {
                SetCheckedTreeNode(s, this.SelectedFolder[s], sf);
            }

            foreach (string s in this.SelectedFiles.Keys)
            {
                SetCheckedTreeNode(s, this.SelectedFiles[s], sf);
            }
            
        }

        private void UnCheckTreeNodes(System.Windows.Forms.TreeNode tn)
        {
            if (tn.Checked)
                tn.Checked = false;
            foreach (System.Windows.Forms.TreeNode subTn in tn.Nodes)
            {
                UnCheckTreeNodes(subTn);
            }
        }

        /// <summary>
        /// Expands the tree down to the path, scanning folders that are not loaded yet, and then
        /// sets the node's check state. If a node still cannot be found after scanning, it returns
        /// without changes.
        /// </summary>
        private void SetCheckedTreeNode(string path, bool isChecked, SelectableFolder sf)
        {
            string[] pathParts;

            
            // UNC path. For example, "\\srv\share\dir" splits into "", "", "srv", "share", "dir".
            // That gives a length of 5, so pathParts becomes "\\srv", "share", "dir".
            if (path.StartsWith("\\"))
            {
                string[] tmp = path.Split('\\');
                // Der Fall tritt auf falls der Server-Name gesucht wird
                if (sf.AddComputer("\\\\" + tmp[2])) 
                {
                    sf.ReScanFolder();
                }
                // Drops the two empty leading pieces and merges the server name into one part, so
                // there are two fewer parts.
                int startpunkt = tmp.Length - 2;
                pathParts = new string[startpunkt];
                pathParts[0] = "\\\\" + tmp[2];
                int j = 1;
                for (int i = 3; i < tmp.Length; i++)
                {
                    pathParts[j] = tmp[i];
                    j++;
                }
            }
 	        else
            {
                pathParts = path.Split('\\');
            }

            // Falls kein "\" im Pfad ist, reden wir von einem Desktopverzeichnis
            if (pathParts.Length > 1)
            {
                // The root node is looked up with a trailing backslash, for example "C:\".
                System.Windows.Forms.TreeNode parent = sf.FindNodeOfFolder(pathParts[0] + "\\");
                // Starts at i = 2 because the root, made of one part, was looked up above. Each
                // step joins the first i parts into a path and finds its node.
                for (int i = 2; i < pathParts.Length; i++)
                {
                    string thisPath = string.Join("\\", pathParts, 0, i);
                    System.Windows.Forms.TreeNode nTN = sf.FindNodeOfFolder(thisPath);
                    if (nTN == null)
                    {
                        System.Windows.Forms.TreeNode nParent = sf.FindNodeOfFolder(string.Join("\\", pathParts, 0, i - 1));
                        if (nParent != null)
                        {
                            // The parent node exists, but this child does not yet, so the parent
                            // folder is scanned to add its children.
                            sf.ScanThisFolder(nParent, true);
                        }
                        else
                        {
                            // A parent that is only found with a trailing backslash is a root,
                            // such as a server, so the server's shares are scanned instead.
                            nParent = sf.FindNodeOfFolder(string.Join("\\", pathParts, 0, i - 1) + "\\");
                            if (nParent != null)
                            {
                                sf.ScanThisServer(nParent);
                            }
                        }
                    }
                    nTN = sf.FindNodeOfFolder(thisPath);
                    if (nTN == null)
                        return;
                    // A node without children has not been loaded yet, so it is scanned before
                    // being expanded.
                    if (nTN.Nodes.Count == 0)
                        sf.ScanThisFolder(nTN, false);
                    nTN.Expand();
                }
                if (parent != null)
                    parent.Expand();
                System.Windows.Forms.TreeNode tn = sf.FindNodeOfFolder(path);
                if (tn != null)
                {
                    tn.Checked = isChecked;
                }
            }
            else // Also ein DekstopVerzeichnis
            {
                // With no backslash in the path, the node is looked up directly by name.
                System.Windows.Forms.TreeNode tn = sf.FindNodeOfFolder(path);
                if (tn != null)
                {
                    tn.Checked = isChecked;
                }
            }
        }
    }
}
