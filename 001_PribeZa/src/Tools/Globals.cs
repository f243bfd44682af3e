using System;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace PribeZa.Tools
{
    /// <summary>
    /// Achtung! Alle Service-internen Sachen hier müssen static sein, ansonsten bekommt man
    /// beim Threading Fehlemeldungen, die sehr schwer zu finden sind!
    /// </summary>
    public static class Globals
    {

        #region Fields

        /// <summary>
        /// EventSource für das Event-Log
        /// </summary>
        public const string EVENTSOURCENAME = "MiroRix";
        
        /// <summary>
        /// Letztes FileInfo des Settingsfiles
        /// </summary>
        private static FileInfo _settingsFileInfo;
        /// <summary>
        /// gespeicherte Cultur
        /// </summary>
        private static CultureInfo _cultureInfo;

        #endregion

        #region Enumerations

        /// <summary>
        /// Legt fest, wie stark das Logging sein soll
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// The numeric values are saved in the settings file, so the order of the members must
            /// not change.
            /// </summary>
            None,
            Minimum,
            Error,
            Alles
        }


        #endregion

        #region Properties
        /// <summary>
        /// Liste mit allen Einstellungen
        /// </summary>
        public static SettingsManager Settings { get; set; }

        /// <summary>
        /// TreeView mit allen Laufwerken des Rechners
        /// </summary>
        public static SelectableFolder SelectableFolder { get; set; }



        /// <summary>
        /// BackupManager von diesem Program
        /// <remarks>Muss statisch sein, so dass auch in allen Threads immer der gleiche Wert drinn steht</remarks>
        /// </summary>
        public static BackupManager BackupManager
        {
            get
            {
                return _backupManager;
            }
            set
            {
                _backupManager = value;
            }
        } public static BackupManager _backupManager = new BackupManager();

        /// <summary>
        /// Sammlung aller Iformationen zu den Targets
        /// </summary>
        public static Dictionary<string, TargetInfo> Targets
        {
            get
            {
                return _targets;
            }
            set
            {
                _targets = value;
            }
        }public static Dictionary<string,TargetInfo> _targets = new Dictionary<string,TargetInfo>();

        /// <summary>
        /// Lädt die Einstellungen im XML-Dateiformat von der Festplatte
        /// </summary>
        public static void LoadSettings()
        {
            // The job settings are loaded before the language, so a bad language file does not
            // stop the settings from loading.
            string srvSetPath = Globals.ApplicationFolder + "\\PribeZa.settings.xml";
            LoadSetting(srvSetPath);
            string guiSetFile = Globals.ApplicationFolder + "\\PribeZa.Language.settings";
            // Keeps the current culture when there is no language file or it is empty.
            ApplicationCulture = Application.CurrentCulture;
            if (System.IO.File.Exists(guiSetFile)
                && new FileInfo(guiSetFile).Length > 0
                )
            {
                string lang = ReadLanguageFile(guiSetFile);
                Application.CurrentCulture = new CultureInfo(lang);
                ApplicationCulture = Application.CurrentCulture;
            }
        }

        /// <summary>
        /// Die aktuell eingestellte Cultur
        /// </summary>
        public static System.Globalization.CultureInfo ApplicationCulture
        {
            get
            {
                return _cultureInfo;
            }
            set
            {
                _cultureInfo = value;
            }
        }

        /// <summary>
        /// Gibt das ApplicationFolder aus
        /// </summary>
        public static string ApplicationFolder
        {
            get
            {
                // Uses the shared folder for all users, so the program and the service read the
                // same files. The folder is created on first access.
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PribeZa";
                if (!System.IO.Directory.Exists(appDataPath))
                {
                    System.IO.Directory.CreateDirectory(appDataPath);
                }
                return appDataPath;
            }
        }

        /// <summary>
        /// Bin ich ein Service? oder frage ich dich als Programm?
        /// </summary>
        public static bool IsService
        {
            get
            {
                return _isService;
            }
            set
            {
                _isService = value;
            }
        } 
        /// <summary>
        /// Flag ob es sich um einen Service handelt
        /// </summary>
        private static bool _isService = false;

        #endregion

        #region Methods
        /// <summary>
        /// Lädt eine Konfigurationsdatei von der Platte
        /// </summary>
        /// <param name="path">Pfad der Konfigurationsdatei</param>
        /// <param name="reload">true, wenn die Einstellungen neu geladen werden</param>
        private static void LoadSetting(string path, bool reload = false)
        {
            // An unreadable or invalid file is replaced by empty settings that are saved at once,
            // so the existing file is overwritten. A reload keeps the loaded settings instead, as
            // the other process may be writing the file, and tries again at the next reload.
            if (System.IO.File.Exists(path))
            {
                XmlDocument xmlSetting = new XmlDocument();
                try
                {
                    xmlSetting.Load(path);
                    Settings = new SettingsManager(xmlSetting);
                }
                catch
                {
                    if (reload)
                        return;
                    Settings = new SettingsManager();
                    SaveSettings();
                }
            }
            else
            {
                Settings = new SettingsManager();
                SaveSettings();
            }
            // Records the file's write time, which ReloadSettings compares against.
            _settingsFileInfo = new FileInfo(path);
            _settingsFileInfo.Refresh();
        }

        /// <summary>
        /// Speichert die Einstellungen im XML-Dateiformat auf die Festplatte
        /// </summary>
        public static void SaveSettings()
        {
            XmlDocument xmlSetting = new XmlDocument();
            // Parsing before deleting means that XML which fails to parse throws while the old
            // file is still there.
            xmlSetting.LoadXml(Settings.SettingXml);
            string settingsFilePath = Globals.ApplicationFolder + "\\PribeZa.settings.xml";
            if (System.IO.File.Exists(settingsFilePath))
                System.IO.File.Delete(settingsFilePath);
            xmlSetting.Save(settingsFilePath);
        }

        /// <summary>
        /// Läd die Settings neu, wenn auf der Festplatte eine neue Datei ist
        /// </summary>
        public static void ReloadSettings()
        {
            string settingsFilePath = Globals.ApplicationFolder + "\\PribeZa.settings.xml";
            FileInfo settingsFileInfo = new FileInfo(settingsFilePath);
            // Any difference in write time counts as a change, not only a newer time.
            if (settingsFileInfo.LastWriteTime != _settingsFileInfo.LastWriteTime)
                LoadSetting(settingsFilePath, true);
        }

        /// <summary>
        /// Speichert die aktuelle Sprache
        /// </summary>
        /// <param name="langName"></param>
        public static void SaveLanguage(string langName)
        {
            string guiSetFile = Globals.ApplicationFolder + "\\PribeZa.Language.settings";
            System.IO.File.WriteAllText(guiSetFile, langName);
            Application.CurrentCulture = new CultureInfo(langName);
            ApplicationCulture = Application.CurrentCulture;
        }

        /// <summary>
        /// Liest den Sprachnamen aus der Sprachdatei. Ältere Dateien im Binärformat werden ebenfalls gelesen.
        /// </summary>
        /// <param name="path">Pfad der Sprachdatei</param>
        /// <returns>Name der Sprache</returns>
        private static string ReadLanguageFile(string path)
        {
            byte[] data = System.IO.File.ReadAllBytes(path);
            // Binärformat: Kopf (17 Bytes), Satztyp 6, Objekt-Id (4 Bytes), danach der String
            if (data.Length > 22 && data[0] == 0 && data[17] == 6)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data, 22, data.Length - 22), Encoding.UTF8);
                string lang = reader.ReadString();
                reader.Close();
                return lang;
            }
            return Encoding.UTF8.GetString(data).Trim();
        }

        /// <summary>
        /// Holt alle Dateien und Ordner von einem Verzeichnis. Für bessere Zugriffszeiten wird dann ein Objekt
        /// diese Informationen speichern und an den BackupTask reichen. Das spart Zeit.
        /// </summary>
        /// <param name="ofFolder">Quellverzeichnis</param>
        /// <param name="task">Die BackupTask-Instanz</param>
        /// <returns>TargetInfo</returns>
        public static TargetInfo GetTargetInfos(string ofFolder, BackupTask task)
        {
            // One TargetInfo is kept per folder and shared by every task that asks for it, so the
            // first task's instance wins.
            if (!Globals.Targets.ContainsKey(ofFolder))
            {
                Globals.Targets.Add(ofFolder, new TargetInfo(ofFolder, task)); 
            }
            return Globals.Targets[ofFolder];
        }


        /// <summary>
        /// Entfernt die TargetInfo des angegebenen Ordners aus dem Verzeichnis
        /// </summary>
        /// <param name="ofFolder">Quellverzeichnis</param>
        /// <param name="task">Die BackupTask-Instanz</param>
        public static void ClearTargetInfo(string ofFolder, BackupTask task)
        {
            // While caching is on, the scanned data stays in memory for later runs.
            if (task.Setting.Cache)
                return;
            Globals.Targets.Remove(ofFolder);
        }

        /// <summary>
        /// Schreibt eine Fehlermeldung in die Ereignisanzeige
        /// </summary>
        /// <param name="ex">Die auftretende Exception</param>
        public static void WriteExceptionToLog(Exception ex)
        {
            string errorMsg = Globals.CreateMessageFromError(ex);
            // This needs the event source to exist already. Writing can throw if the source is
            // missing and cannot be created.
            EventLog.WriteEntry(Globals.EVENTSOURCENAME,
                errorMsg,
                EventLogEntryType.Error);
        }

        /// <summary>
        /// Baut eine Fehlermeldung aus einer Exception
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <returns>Ein String, der die Meldung enthält</returns>
        public static string CreateMessageFromError(Exception exception)
        {
            StringBuilder strExcep = new StringBuilder(exception.GetType().Namespace);
            strExcep.Append(":\n");
            // Adds the type, message and stack of each inner exception in turn. The namespace at
            // the start comes from the outermost exception.
            for (; exception != null; exception = exception.InnerException)
            {
                strExcep.AppendFormat("{0}\n{1}\n{2}",
                    exception.GetType().ToString(),
                    exception.Message,
                    exception.StackTrace);

            }
            return strExcep.ToString();
        }

        /// <summary>
        /// Wandelt einen Pfad um, so dass auch Dateien mit sehr langen Pfaden zugreifbar werden
        /// </summary>
        /// <param name="path">zu wandelnder Pfad</param>
        /// <returns>Pfad mit dem Präfix für lange Pfade</returns>
        public static string UnicodePath(string path)
        {
            // For example, "\\srv\share" becomes "\\?\UNC\srv\share". Substring(1) keeps one
            // leading backslash. A local path such as "C:\x" becomes "\\?\C:\x".
            if (path.StartsWith(@"\\"))
                return @"\\?\UNC" + path.Substring(1);
            return @"\\?\" + path;
        }

        #endregion
    }
}
