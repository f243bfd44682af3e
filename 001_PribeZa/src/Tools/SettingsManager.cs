/*
 * Keeps the named backup settings, along with the window size and status-server options. It loads
 * them from one XML document, writes them back to it, and decides which setting runs next.
 * Settings looks a setting up by name, and NextRunningTasks holds the same Setting objects in run
 * order. Every add and remove changes both collections so they stay in step. NextRunningTask moves
 * the setting it picks to the end of that list, which gives a round-robin order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace PribeZa.Tools
{
    [Serializable]
    public class SettingsManager
    {
        public int SettingHeight { get; set; }
        public int SettingWidth { get; set; }

        public bool UseStatusServer { get; set; }
        public int StatusPort { get; set; }
        
        public List<Setting> NextRunningTasks { get; set; }
        public Dictionary<String, Setting> Settings { get; set; }

        public SettingsManager()
        {
            Settings = new Dictionary<string, Setting>();
            NextRunningTasks = new List<Setting>();

            UseStatusServer = false;
            // Default port, also used when a loaded document has no StatusPort node.
            StatusPort = 4242;
        }

        public SettingsManager(XmlDocument xml)
        {
            Settings = new Dictionary<string, Setting>();
            NextRunningTasks = new List<Setting>();

            // These two nodes are required. A missing node throws a NullReferenceException, and
            // non-numeric text throws a FormatException. The status-server nodes below are
            // optional.
            SettingHeight = Int32.Parse(xml.SelectSingleNode("RDWinBackup/Manager/SettingHeight").InnerText);
            SettingWidth = Int32.Parse(xml.SelectSingleNode("RDWinBackup/Manager/SettingWidth").InnerText);

            if (xml.SelectSingleNode("RDWinBackup/Manager/UseStatusServer") != null)
                UseStatusServer = Boolean.Parse(xml.SelectSingleNode("RDWinBackup/Manager/UseStatusServer").InnerText);
            if (xml.SelectSingleNode("RDWinBackup/Manager/StatusPort") != null)
                StatusPort = Int32.Parse(xml.SelectSingleNode("RDWinBackup/Manager/StatusPort").InnerText);
            else
                StatusPort = 4242;

            // Each Setting node goes through SaveSetting, so nodes with no selection are dropped
            // and a repeated name keeps the first one read.
            foreach (XmlNode node in xml.SelectNodes("RDWinBackup/Settings/Setting"))
            {
                SaveSetting(node);
            }
        }

        public string SettingXml
        {
            get
            {
                string xml = 
@"<?xml version=""1.0"" encoding=""utf-8""?>
<RDWinBackup>
    <Manager>
        <SettingHeight>{SETTINGHEIGHT}</SettingHeight>
        <SettingWidth>{SETTINGWIDTH}</SettingWidth>
        <UseStatusServer>{USESTATUSSERVER}</UseStatusServer>
        <StatusPort>{STATUSPORT}</StatusPort>
    </Manager>
    <Settings>
        {SETTINGS}
    </Settings>
</RDWinBackup>
";
                // Boolean.ToString writes True or False, which Boolean.Parse in the loading
                // constructor reads back.
                return xml.Replace("{SETTINGHEIGHT}",SettingHeight.ToString()).
                    Replace("{SETTINGWIDTH}",SettingWidth.ToString()).
                    Replace("{USESTATUSSERVER}",UseStatusServer.ToString()).
                    Replace("{STATUSPORT}", StatusPort.ToString()).
                    Replace("{SETTINGS}", SettingsXml);
            }
        }

        private string SettingsXml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // One XML fragment per setting, one per line, in the dictionary's enumeration
                // order.
                foreach (Setting setting in Settings.Values)
                {
                    sb.AppendLine(setting.SettingXml);
                }
                return sb.ToString();
            }
        }

        public Boolean SaveSetting(XmlNode settingNode)
        {
            Setting setting = new Setting(settingNode);

            if (setting.HasSelection && !Settings.ContainsKey(setting.Name))
            {
                Settings.Add(setting.Name, setting);
                NextRunningTasks.Add(setting);
            }
            return true;
        }
        /// <summary>
        /// Updates an existing setting in place or creates a new one, then passes the tree to
        /// ScanTreeView. If there is a selection, the fields are copied, a new setting is added to
        /// both collections, and true is returned. If there is none, the setting is removed from
        /// both collections if it was stored, and false is returned.
        /// </summary>
        public Boolean SaveSetting(String name, TreeView selection, String targetFolder, int startHour, int waitHour, int generations, int logLevel, Boolean writeLog, Boolean notInMemory, Boolean cache)
        {
            Setting setting;
            if (Settings.ContainsKey(name))
                setting = Settings[name];
            else
                setting = new Setting(name);
            
            setting.ScanTreeView(selection);

            if (setting.HasSelection)
            {
                setting.TargetFolder = targetFolder;
                setting.StartHour = startHour;
                setting.WaitHour = waitHour;
                setting.Generations = generations;
                // The integer is cast without a range check, so a value outside the enum's members
                // is stored as is.
                setting.LogLevel = (Globals.LogLevel)logLevel;
                setting.LogToDisk = writeLog;
                setting.LogNotInMemory = notInMemory;
                setting.Cache = cache;

                if (!Settings.ContainsKey(name))
                {
                    Settings.Add(name, setting);
                    NextRunningTasks.Add(setting);
                }
                return true;
            }
            else
            {
                if (Settings.ContainsKey(name))
                {
                    Settings.Remove(name);
                    NextRunningTasks.Remove(setting);
                }
                return false;
            }
        }

        public Boolean DeleteSetting(String name)
        {
            if (Settings.ContainsKey(name))
            {
                NextRunningTasks.Remove(Settings[name]);
                Settings.Remove(name);
                return true;
            }
            return false;
        }

        public Setting Setting(String name)
        {
            if (Settings.ContainsKey(name))
                return Settings[name];
            else
                return null;
        }

        public SortedList<string, string> SettingNames
        {
            get
            {
                SortedList<string, string> settingNames = new SortedList<string, string>();

                foreach (String name in Settings.Keys)
                {
                    settingNames.Add(name, name);
                }
                return settingNames;
            }
        }

        /// <summary>
        /// With checkTime set, a task can only start at the exact top of the hour, with minute and
        /// second both 0; at any other time this returns null. The first listed setting whose
        /// CanRunNow accepts the current hour is moved to the end and returned. Without checkTime
        /// the first setting always wins: for [A, B, C] it returns A and leaves [B, C, A]. An empty
        /// list returns null.
        /// </summary>
        public Setting NextRunningTask(Boolean checkTime)
        {
            DateTime NowTime = DateTime.Now;
            if (checkTime)
            {
                if (NowTime.Minute != 0 || NowTime.Second != 0)
                {
                    return null;
                }
            }
            int hour = NowTime.Hour;
            for (int i = 0; i < NextRunningTasks.Count; i++)
            {
                Setting setting = NextRunningTasks[i];
                if (setting.CanRunNow(hour) || !checkTime)
                {
                    NextRunningTasks.Remove(setting);
                    NextRunningTasks.Add(setting);
                    return setting;
                }
            }
            return null;
        }

    }
}
