/*
 * Runs one backup pass on a background thread and reports its progress and log to a window. Start
 * resets the counters and launches Saving, which scans source and target, prunes old generations
 * under the target's F folder, copies new or changed files into a new F generation named by the
 * start hour and hard-links them into Current, then moves files that are gone from the source, as
 * listed in the target information, into a D generation of the same name. The TargetInfo built
 * from the target is updated in place by each step, so the next step sees what the previous one
 * changed. Stop only sets a flag that the loops poll, and the run then ends through SavingDone,
 * which closes the log file and raises BackupFinished. AddLog is called from both the caller's
 * thread and the worker, and it guards the in-memory list and the log file with one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using PribeZa.Tools.IO;

namespace PribeZa.Tools
{
	/// <summary>
	/// Dieses Datenbank stellt die Informationen zut Verfügung, die von der Windows Darstellung angezeigt werden.
	/// </summary>
	public class BackupTask
	{
		/// <summary>
		/// Raised by SavingDone on the backup thread, not on the thread that called Start, so
		/// handlers run on the worker thread.
		/// </summary>
		public EventHandler BackupFinished { get; set; }
        /// <summary>
        /// Raised after each entry is added to the in-memory log, on whichever thread called
        /// AddLog; it is not raised when an entry only goes to the log file.
        /// </summary>
        public EventHandler NewLogEntry { get; set; }

		/// <summary>
		/// Aktueller Fortschritt bei der Sicherung.
		/// </summary>
		public int BackupProgress { get; set; }

		/// <summary>
		/// Set by Start and cleared at the end of SavingDone; AbortRequested uses it to tell a
		/// running pass from none.
		/// </summary>
		private Thread _backupThread;
		/// <summary>
		/// Written by Stop on the caller's thread and read by the worker; volatile makes the write
		/// visible to the worker without a lock.
		/// </summary>
		private volatile bool _stopRequested;

		/// <summary>
		/// Zeigt die eingestellten Informationen für die Sicherung an.
		/// </summary>
		public Setting Setting { get; set; }

		/// <summary>
		/// Taken once in Start. Formatted as yyyyMMddHH it names the log file and the F and D
		/// generation folders, so two runs started within the same hour share those names.
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Caption of the current step for display; empty before a run and again after SavingDone.
		/// </summary>
		public string BackupStep { get; set; }

		/// <summary>
		/// Totals for the run; within this class only Clear writes them.
		/// </summary>
		public long BackupDirectories { get; set; }
		public long BackupFiles { get; set; }
		public long BackupBytes { get; set; }
		/// <summary>
		/// Running counts against those totals. Each source folder and file is counted once it has
		/// been handled, whether or not it had to be copied, and BackupedBytes also moves during
		/// large copies through File_CopyProgress.
		/// </summary>
		public long BackupedDirectories { get; set; }
		public long BackupedFiles { get; set; }
		public long BackupedBytes { get; set; }
		/// <summary>
		/// Bytes already reported by progress events for the large file being copied; set to 0
		/// before each such copy so File_CopyProgress can turn running totals into increments.
		/// </summary>
		public long LastProgress { get; set; }
		
		/// <summary>
		/// Created by the first copy of a run in CheckAndCopy and dropped by Clear, so Transferrate
		/// and AverageTransferrate read 0 until something has been copied.
		/// </summary>
		private BackupSpeed _speedCalc;
		public long Transferrate
		{
			get
			{
				if (_speedCalc == null)
					return 0;
				else
					return _speedCalc.Transferrate;
			}
		}
		public long AverageTransferrate
		{
			get
			{
				if (_speedCalc == null)
					return 0;
				else
					return _speedCalc.AverageRate;
			}
		}

		/// <summary>
		/// Marks the setting as run as soon as a task is built for it, before Start is called.
		/// </summary>
		public BackupTask(Setting setting)
		{
			Setting = setting;
			Setting.HasBeenRunned = true;
		}

		/// <summary>
		/// Returns at once; the pass runs on a new thread at the lowest priority, after the
		/// counters are reset and StartTime is taken.
		/// </summary>
		public void Start()
		{
			Clear();
			StartTime = DateTime.Now;
			_backupThread = new Thread(new ThreadStart(Saving));
			// Culture-dependent formatting on the worker, such as the dates in log rows, follows
			// the application culture instead of the thread default.
			_backupThread.CurrentCulture = Globals.ApplicationCulture;
			_backupThread.Priority = ThreadPriority.Lowest;
			_backupThread.Start();
		}

		public void Stop()
		{
			AddLog("Stop requested", Globals.LogLevel.Minimum, true);
			// This only requests the stop. The worker checks AbortRequested between steps and
			// then calls SavingDone, so the log is closed and BackupFinished is raised.
			_stopRequested = true;
		}

		/// <summary>
		/// Does not touch the in-memory log, so entries from earlier runs of the same task stay in
		/// Log.
		/// </summary>
		private void Clear()
		{
			_speedCalc = null;
			BackupStep = "";
			BackupProgress = 0;
			BackupDirectories = 0;
			BackupFiles = 0;
			BackupBytes = 0;
			BackupedDirectories = 0;
			BackupedFiles = 0;
			BackupedBytes = 0;
		}

		public bool AbortRequested
		{
			get
			{
				if (_backupThread == null) return false;
				// This is true from the Stop call on. After SavingDone clears _backupThread it reads
				// false again.
				return _stopRequested;
			}
		}

		
		/// <summary>
		/// In-memory log rows; this list is also the lock object that guards both the list and
		/// _logWriter.
		/// </summary>
		private List<string> _logInformations = new List<string>();
		/// <summary>
		/// Open only from the start of Saving until SavingDone or the catch in Saving, and only
		/// when LogToDisk is set; null otherwise.
		/// </summary>
		private StreamWriter _logWriter;

		public string Log
		{
			// The backup thread adds entries while the window reads the log, so both take the lock.
			get { lock (_logInformations) return String.Join(Environment.NewLine, _logInformations.ToArray()); }
		}

		/// <summary>
		/// With insertLineBreak set, writes a blank line to each active log target before the row,
		/// then hands the row to the two-argument overload, which applies the same level check
		/// again.
		/// </summary>
		public void AddLog(string row, Globals.LogLevel dependsLoglevel, bool insertLineBreak)
		{
			if (dependsLoglevel <= Setting.LogLevel)
			{
				if (insertLineBreak)
				{
					// Before the start and after the end of the run there is no log file to write
					// to, as when Stop comes then.
					lock (_logInformations)
					{
						if (this.Setting.LogToDisk && _logWriter != null)
							_logWriter.WriteLine("");
					}

					if (!this.Setting.LogToDisk || !this.Setting.LogNotInMemory)
						lock (_logInformations) _logInformations.Add("");
				}
			}
			AddLog(row, dependsLoglevel);
		}
        /// <summary>
        /// Appends, on a new line, the text Globals.CreateMessageFromError builds from the
        /// exception, with an optional blank line before the entry.
        /// </summary>
        public void AddLog(string row, Globals.LogLevel dependsLoglevel, Exception e, bool insertLineBreak)
        {
            AddLog(row + Environment.NewLine + Globals.CreateMessageFromError(e), dependsLoglevel, insertLineBreak);
        }
		public void AddLog(string row, Globals.LogLevel dependsLoglevel)
		{
			// An entry is kept only when its level is at or below Setting.LogLevel; otherwise
			// nothing is written or raised.
			if (dependsLoglevel <= Setting.LogLevel)
			{
				lock (_logInformations)
				{
					// The file write is done under the lock so it cannot run while SavingDone or
					// the catch in Saving closes the writer.
					if (this.Setting.LogToDisk && _logWriter != null)
						_logWriter.WriteLine(String.Format(ResManager.Str("LogFormat"), DateTime.Now, (dependsLoglevel == Globals.LogLevel.Error ? "ERROR!!! " : ""), (row)));
				}

				// Memory gets the row unless LogToDisk and LogNotInMemory are both set; the Log
				// text and NewLogEntry depend on this copy.
				if (!this.Setting.LogToDisk || !this.Setting.LogNotInMemory)
				{
					lock (_logInformations) _logInformations.Add(String.Format(ResManager.Str("LogFormat"), DateTime.Now, (dependsLoglevel == Globals.LogLevel.Error ? "ERROR!!! " : ""), (row)));
				
					// Raised after the lock is released, so a handler that reads Log from another
					// thread is not held up by this call.
					if (this.NewLogEntry != null) this.NewLogEntry(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Like the overload with insertLineBreak, but without the blank line and with a newline
		/// after the error text.
		/// </summary>
		public void AddLog(string row, Globals.LogLevel dependsLoglevel, Exception e)
		{
			AddLog(row + Environment.NewLine + Globals.CreateMessageFromError(e) + Environment.NewLine, dependsLoglevel);
		}

		/// <summary>
		/// Steps run in a fixed order because each one reads and updates the same targetInfo:
		/// pruning needs the target scan, the copy adds new Current entries, and CheckAndRemove
		/// compares the updated entries with the source.
		/// </summary>
		private void Saving()
		{
			try
			{
				if (this.Setting.LogToDisk)
					_logWriter = new StreamWriter(this.Setting.TargetFolder + "\\" + String.Format("{0:yyyyMMddHH}", StartTime) + ".log", true, Encoding.UTF8);
				AddLog(ResManager.Str("BackupGestartet"), Globals.LogLevel.Minimum);

				this.SetProgress(1);
				SourceInfo sourceInfo = new SourceInfo(this.Setting, this);
				// An abort during a step ends the run through SavingDone, so the log file is
				// closed and BackupFinished raised as on a normal finish.
				if (this.AbortRequested) { this.SavingDone(); return; }


				this.SetProgress(2);
				TargetInfo targetInfo = Globals.GetTargetInfos(this.Setting.TargetFolder, this);
				if (this.AbortRequested) { this.SavingDone(); return; }


				this.SetProgress(3);
				this.CheckAndRemoveOld(targetInfo);
				if (this.AbortRequested) { this.SavingDone(); return; }

                // A full forced collection with a wait for finalizers runs between pruning and
                // copying.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();

				this.SetProgress(4);
				this.CheckAndCopy(targetInfo, sourceInfo);
				if (this.AbortRequested) { this.SavingDone(); return; }


				this.SetProgress(5);
				// No abort check follows this step: CheckAndRemove may return early, and
				// ClearTargetInfo and SavingDone still run after it.
				this.CheckAndRemove(targetInfo, sourceInfo);


				// Not reached when an earlier step aborts, since those paths return before it.
				Globals.ClearTargetInfo(this.Setting.TargetFolder, this);

				targetInfo = null;
				sourceInfo = null;

				this.SavingDone();

				
			}
			catch (Exception e)
			{
				Globals.WriteExceptionToLog(e);
				// The exception is logged first, the log file closed with what was written to it,
				// and the exception then rethrown on the worker thread.
				lock (_logInformations) { if (_logWriter != null) _logWriter.Close(); _logWriter = null; }
				throw e;
			}
		}

		/// <summary>
		/// Runs on the worker thread for normal ends and aborts, but not after an exception.
		/// _backupThread is cleared last, so AbortRequested still reports a pending stop while
		/// BackupFinished handlers run.
		/// </summary>
		private void SavingDone()
		{
			this.BackupStep = "";
			AddLog(String.Format(ResManager.Str("BackupFertig")), Globals.LogLevel.Minimum, true);
			if (this.Setting.LogToDisk)
				lock (_logInformations) { _logWriter.Close(); _logWriter = null; }
			if (this.BackupFinished != null) this.BackupFinished(this, new EventArgs());
			_backupThread = null;
		}

		/// <summary>
		/// Maps the five steps to fixed percentages 0, 15, 30, 45 and 95, and any other value
		/// changes nothing. The two scan steps log at level Alles, the others at Minimum.
		/// </summary>
		private void SetProgress(int step)
		{
			switch (step)
			{

				case 1: //Backup Quellordner wird gescannt
					this.AddLog(String.Format(ResManager.Str("ScanSource")), Globals.LogLevel.Alles, true);
					this.BackupStep = ResManager.Str("BackupTaskScanSource");
					this.BackupProgress = 0;
					break;

				case 2: //Backup Zielordner wird gescannt
					this.AddLog(String.Format(ResManager.Str("ScanTarget")), Globals.LogLevel.Alles, true);
					this.BackupStep = ResManager.Str("BackupTaskScanTarget");
					this.BackupProgress = 15;
					break;

				case 3: //Backup veraltete Generationen werden gelöscht
					this.AddLog(String.Format(ResManager.Str("RemoveOldGenerations")), Globals.LogLevel.Minimum, true);
					this.BackupStep = ResManager.Str("BackupTaskRemoveGen");
					this.BackupProgress = 30;
					break;

				case 4: //Backup kopieren
					// The message shows the F generation folder that CheckAndCopy will fill, built
					// from the same start hour.
					this.AddLog(String.Format(ResManager.Str("InfoCopyNewOrChanged"), this.Setting.TargetFolder + "\\F\\" + String.Format("{0:yyyyMMddHH}", StartTime) + "\\"), Globals.LogLevel.Minimum, true);
					this.BackupStep = ResManager.Str("BackupTaskCopying");
					this.BackupProgress = 45;
					break;

				case 5: //Backup Del-Folder
					this.AddLog(String.Format(ResManager.Str("DelInfo")), Globals.LogLevel.Minimum, true);
					this.BackupStep = ResManager.Str("BackupTaskDeleting");
					this.BackupProgress = 95;
					break;
			}
		}

		// Prüft auf veraltete Generationen und löscht alte Daten
		private void CheckAndRemoveOld(TargetInfo ti)
		{
			if (!PribeZa.Tools.IO.Directory.Exists(this.Setting.TargetFolder + "\\f")) return; //Es sind keine Daten vorhanden


			
			// Each entry is one generation folder under TargetFolder\f.
			var generations = PribeZa.Tools.IO.Directory.GetDirectories(this.Setting.TargetFolder + "\\f");
			// Number of generations to remove so that, together with the one this run adds,
			// Setting.Generations remain. Example: 5 folders and Generations = 3 gives del = 3, so
			// indices 0 to 2 are pruned and 3 and 4 kept. A 0 or negative result means nothing is
			// pruned. This relies on the folder list being in oldest-first order. The newest
			// existing generation is always kept, even with Generations 1, since the pruned ones
			// are merged into it.
			int del = generations.Length - this.Setting.Generations + 1;

			if (del <= 0) return; // Es wurden noch nicht genügend Generationen gespeichert
			// Clamp so at least the newest generation survives, which matters only when
			// Generations is 0 or less. Example: 4 folders with Generations 0 give del 5, clamped
			// to 3.
			if (del >= generations.Length) del = generations.Length - 1;
			

			// The oldest generation that is kept; the pruned generations are merged into it.
			string NeiestDelFolder = generations[del];
			// Runs from the newest pruned generation down to the oldest. examImformation is built
			// anew on each pass, after the previous pass has moved files into NeiestDelFolder, so
			// a file already merged from a newer pruned generation is found there and the older
			// copy is deleted instead.
			for (int loop = del - 1; loop >= 0; loop--)
			{
				string OldestToDelete = generations[loop];
				TargetInfo deleteInformation = new TargetInfo(OldestToDelete, true, this);
				if (this.AbortRequested) return;							// **Abbruch falls gewünscht**

				//Prüfen, wo die Dateien seien können, wenn sie in der nächsten Generation wiederverwendet werden
				TargetInfo examImformation = new TargetInfo(NeiestDelFolder, true, this);
				if (this.AbortRequested) return;							// **Abbruch falls gewünscht**


				/***** ENDLICH LÖSCHEN ******/

                AddLog(ResManager.Str("InfoGenerationDel"), Globals.LogLevel.Alles);
				//Dateien löschen
				foreach (string c in deleteInformation.Files.Keys)
				{
					// Files whose key is no longer in the target information are not carried
					// forward; they are deleted outright after their attributes are set to Normal
					// so a read-only file can be removed.
					if (!ti.Files.ContainsKey(c))
					{
						Tools.IO.FileInfo file = new Tools.IO.FileInfo(deleteInformation.Files[c].FullName);
						try
						{
							file.Attributes = FileAttributes.Normal;
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFileAttributeUnchanged"), file.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }

						try
						{
							PribeZa.Tools.IO.File.Delete(file.FullName);
							AddLog(String.Format(ResManager.Str("FileDeleted"), file.FullName), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFileDelete"), file.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}
					if (this.AbortRequested) return;							// **Abbruch falls gewünscht**
				}
				AddLog(ResManager.Str("InfoGenerationDel2"), Globals.LogLevel.Alles);
				//Ordner aus Delete-Generation löschen
				foreach (string c in deleteInformation.Directories.Keys)
				{
					// Folders whose key is not in the target information are removed with their
					// content; the Exists check skips folders already removed together with a
					// parent earlier in the loop.
					if (PribeZa.Tools.IO.Directory.Exists(deleteInformation.Directories[c].FullName) && !ti.Directories.ContainsKey(c))
					{
						try
						{
							PribeZa.Tools.IO.Directory.Delete(deleteInformation.Directories[c].FullName, true);
							this.AddLog(String.Format(ResManager.Str("FolderDeleted"), deleteInformation.Directories[c].FullName), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFolderDelete"), deleteInformation.Directories[c].FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}
					if (this.AbortRequested) return;							// **Abbruch falls gewünscht**
				}
				AddLog(ResManager.Str("InfoGenerationMove"), Globals.LogLevel.Alles);
				//Ordner in L-Folder verschieben
				foreach (string c in deleteInformation.Directories.Keys)
				{
					// Remaining folders that the kept generation lacks are moved over whole,
					// keeping their relative path by cutting OldestToDelete off the front. Their
					// files go with them, so the file loop below no longer finds those files.
					if (PribeZa.Tools.IO.Directory.Exists(deleteInformation.Directories[c].FullName) && !examImformation.Directories.ContainsKey(c))
					{
						string targetName = NeiestDelFolder + deleteInformation.Directories[c].FullName.Substring(OldestToDelete.Length);
						try
						{
							// Only the parent of targetName is created, so the moved folder itself
							// becomes the last level.
							this.CreateDirectory(targetName.Substring(0, targetName.LastIndexOf("\\")));
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyFolderCreated"), targetName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }

						try
						{
							PribeZa.Tools.IO.Directory.Move(deleteInformation.Directories[c].FullName, targetName);
							this.AddLog(String.Format(ResManager.Str("FolderMoved"), deleteInformation.Directories[c].FullName, targetName), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFolderMoved"), deleteInformation.Directories[c].FullName, targetName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}
					if (this.AbortRequested) return;							// **Abbruch falls gewünscht**
				}

				AddLog(ResManager.Str("InfoGenerationFileMove"), Globals.LogLevel.Alles);
				//Hardlink in L-Folder (Alt) verschieben
				foreach (string c in deleteInformation.Files.Keys)
				{
					// The Exists check skips files that already went with a folder moved or
					// deleted above.
					if (PribeZa.Tools.IO.File.Exists(deleteInformation.Files[c].FullName))
					{
						// A file that the kept generation lacks is moved into it under the same
						// relative path; one it already has is deleted below.
						if (!examImformation.Files.ContainsKey(c))
						{
							try
							{
								PribeZa.Tools.IO.File.Move(deleteInformation.Files[c].FullName, NeiestDelFolder + deleteInformation.Files[c].FullName.Substring(OldestToDelete.Length));
								AddLog(String.Format(ResManager.Str("FileMoved"), deleteInformation.Files[c].FullName, (NeiestDelFolder + deleteInformation.Files[c].FullName.Substring(OldestToDelete.Length))), Globals.LogLevel.Alles);
							}
							catch (Exception e) { AddLog(String.Format(ResManager.Str("ErrorFileMoved"), deleteInformation.Files[c].FullName, NeiestDelFolder + deleteInformation.Files[c].FullName.Substring(OldestToDelete.Length), Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						}
						else
						{ //Datei direkt löschen, uninteressant das es der Link ist
							PribeZa.Tools.IO.FileInfo file = new PribeZa.Tools.IO.FileInfo(deleteInformation.Files[c].FullName);
							try
							{
								file.Attributes = FileAttributes.Normal;
							}
							catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFileAttributeUnchanged"), file.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }

							try
							{
								PribeZa.Tools.IO.File.Delete(file.FullName);
								AddLog(String.Format(ResManager.Str("FileDeleted"), file.FullName), Globals.LogLevel.Alles);
							}
							catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFileDelete"), file.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						}
					}
					if (this.AbortRequested) return;							// **Abbruch falls gewünscht**
				}

				try
				{
					// Whatever is left of the pruned generation, such as folders the kept
					// generation already had, is removed recursively.
					PribeZa.Tools.IO.Directory.Delete(OldestToDelete, true);
					this.AddLog(String.Format(ResManager.Str("FolderDeleted"), OldestToDelete), Globals.LogLevel.Alles);
				}
				catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFolderDelete"), OldestToDelete, Environment.NewLine, e.Message), Globals.LogLevel.Error); }

				if (this.AbortRequested) return;							// **Abbruch falls gewünscht**
			}
		}

		//Prüfen und kopieren der unterschiedlichen oder neuen Dateien
		private void CheckAndCopy(TargetInfo ti, SourceInfo si)
		{
			// Same F folder name that SetProgress logs; the trailing backslash lets relative paths
			// be appended directly.
			string TargetDirectory = String.Format("{0}\\F\\{1:yyyyMMddHH}\\", this.Setting.TargetFolder, StartTime);

			try
			{
				if (!PribeZa.Tools.IO.Directory.Exists(TargetDirectory))
				{
					try
					{
						this.CreateDirectory(TargetDirectory);
						this.AddLog(String.Format(ResManager.Str("CopyCreateFolder"), TargetDirectory), Globals.LogLevel.Alles);
					}
					catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyCreateFolder"), TargetDirectory, Environment.NewLine, e.Message), Globals.LogLevel.Error); return; }
					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}

			}
			catch
			{
				//Fehler beim Öffnen des Archivverzeichnis
				throw;
			}

			//Verzeichnisstruktur kopieren
			try
			{
				this.AddLog(ResManager.Str("CopyInfoSearchingFolder"), Globals.LogLevel.Alles);
				foreach (string fi in si.Directories.Keys)
				{
					// A folder missing from the target is created only under Current here; its F
					// copy is made later, when a file inside it is copied.
					if (!ti.Directories.ContainsKey(fi)) // Wenn der Ordner im Archiv noch nicht besteht
					{
						string sFolder = "";
						sFolder = this.Setting.TargetFolder + "\\Current\\" + this.RelativePath(si.Directories[fi].FullName);
						try
						{
							CreateDirectory(sFolder);
							this.AddLog(String.Format(ResManager.Str("CopyInfoFolderCreated"), sFolder, si.Directories[fi].FullName), Globals.LogLevel.Alles);
						}
						catch (Exception e)
						{
							this.AddLog(String.Format(ResManager.Str("ErrorCopyFolderCreated"), sFolder, Environment.NewLine, e.Message), Globals.LogLevel.Error);
						}
					}
					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
					// Counted for every source folder, created or not.
					this.BackupedDirectories++;
				}
			}
			catch
			{
				//Fehler beim Scannen...
				throw;
			}


			try
			{
				this.AddLog(ResManager.Str("CopyInfoSearchingFiles"), Globals.LogLevel.Alles);
				foreach (string fp in si.Files.Keys)
				{
					PribeZa.Tools.IO.FileInfo fi = si.Files[fp];

					bool addFile = false;
					// A file is copied when it is new to the target or its last write time differs
					// in either direction; size and content are not compared.
					if (!ti.Files.ContainsKey(fp))
					{
						addFile = true;
						this.AddLog(String.Format(ResManager.Str("CopyInfoFileNew"), si.Files[fp].FullName), Globals.LogLevel.Alles);
					}
					else if (!ti.Files[fp].LastWriteTime.Equals(si.Files[fp].LastWriteTime))
					{
						addFile = true;
						this.AddLog(String.Format(ResManager.Str("CopyInfoFileChanged"), si.Files[fp].FullName), Globals.LogLevel.Alles);
					}

					if (addFile) //Wenn die Datei im Archiv nicht bekannt ist, oder sich seit dem letzten backup entsprechend geändert hat
					{
						// Example: source C:\data\a.txt gives the relative path C\data\a.txt and
						// TD TargetFolder\F\<hour>\C\data\a.txt.
						string TD = TargetDirectory + this.RelativePath(si.Files[fp].FullName);
						string DirName = TD.Substring(0, TD.LastIndexOf(@"\"));
						if (!PribeZa.Tools.IO.Directory.Exists(DirName)) //Wenn der Zielordner noch nicht existiert
						{
							try
							{
								CreateDirectory(DirName);
								this.AddLog(String.Format(ResManager.Str("CopyInfoFolderCreated2"), DirName), Globals.LogLevel.Alles);
							}
							catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyFolderCreated"), DirName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						}

						#region CopyFile
                        // The first copy of the run creates the speed calculator, so the rates
                        // stay 0 until then.
                        if (this._speedCalc == null)
                            this._speedCalc = new BackupSpeed();
                        try
                        {
                            // Files under 20971520 bytes are copied in one call and reported to
                            // the speed calculator at once; larger ones go through CopyFile with
                            // progress events so the counters move during the copy. CopiedBytes is
                            // set to the byte count of each new piece, not to a total.
                            if (si.Files[fp].Length < 20971520) //20971520 = 20 MB
                            {
                                PribeZa.Tools.IO.File.Copy(si.Files[fp].FullName, TD, true);
                                this._speedCalc.CopiedBytes = si.Files[fp].Length;
                            }
                            else
                            {
                                LastProgress = 0;
                                PribeZa.Tools.IO.File.CopyProgressEventHandler cpeh = new PribeZa.Tools.IO.File.CopyProgressEventHandler(File_CopyProgress);
                                // CopyProgress is a static event of the File class, so the handler
                                // is attached only around this one copy.
                                PribeZa.Tools.IO.File.CopyProgress += cpeh;
                                PribeZa.Tools.IO.File.CopyFile(si.Files[fp].FullName, TD);
                                PribeZa.Tools.IO.File.CopyProgress -= cpeh;
                                // Progress events already added this file's bytes to
                                // BackupedBytes, and they are taken off again because every source
                                // file's size is added at the end of the loop body. Example: a 30
                                // MB file raises events totalling 30 MB, LastProgress ends at 30
                                // MB, the subtraction brings the count back, and the final
                                // addition counts the file once.
                                BackupedBytes -= LastProgress;
                            }

                            this.AddLog(String.Format(ResManager.Str("CopyInfoFileCopied"), si.Files[fp].FullName, TD), Globals.LogLevel.Alles);
                        }
                        catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorFileCopied"), si.Files[fp].FullName, TargetDirectory + fp, Environment.NewLine, e.Message), Globals.LogLevel.Error); continue; }
						#endregion

						PribeZa.Tools.IO.FileInfo TargetFileInfo = new PribeZa.Tools.IO.FileInfo(TD);

						#region UpdateFileTimes von Target
						try
						{
							// Read-only is cleared on the copy before its times are set from the
							// source and is not set again here.
							if ((TargetFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								TargetFileInfo.Attributes -= FileAttributes.ReadOnly;
							}

							TargetFileInfo.UpdateFileTimes(fi);
							AddLog(String.Format(ResManager.Str("CopyAttributesUpdated"), fi.FullName, TargetFileInfo.FullName), Globals.LogLevel.Alles);

						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyAttributes"), fi.FullName, TargetFileInfo.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						#endregion

						#region CreateHardlink in Current
						// The Current path is TD with the F generation prefix swapped for Current,
						// so both trees share one relative layout, such as
						// TargetFolder\Current\C\data\a.txt.
						string FileHardLink = TD.Replace(TargetDirectory, this.Setting.TargetFolder + "\\Current\\");

						CreateDirectory(FileHardLink.Substring(0, FileHardLink.LastIndexOf(@"\"))); //Wenn Ordner im Archiv nicht existiert, wird er angelegt

						if (PribeZa.Tools.IO.File.Exists(FileHardLink)) //Wenn Datei im Archiv noch vorhanden ist (durch fehler wurde die evtl. Datei im Archiv nicht gelöscht
						{
							Tools.IO.FileInfo targetToDelete = new PribeZa.Tools.IO.FileInfo(FileHardLink);
							this.AddLog(String.Format(ResManager.Str("CopyHardlinkFound"), FileHardLink), Globals.LogLevel.Alles);
							try
							{
								targetToDelete.Attributes = FileAttributes.Normal;
								PribeZa.Tools.IO.File.Delete(targetToDelete.FullName);
								AddLog(String.Format(ResManager.Str("CopyHardlinkDeleted"), FileHardLink), Globals.LogLevel.Alles);
							}
							catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyHardlinkDeleted"), FileHardLink, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						}
						// An abort here leaves the copy in F without a name in Current.
						if (this.AbortRequested) return; // **Abbruch falls gewünscht**

						try
						{
							// The copy in F and the entry in Current become two names of the same
							// file data.
							TargetFileInfo.CreateHardlinkToName(FileHardLink);
							this.AddLog(String.Format(ResManager.Str("CopyHardlinkCreated"), FileHardLink), Globals.LogLevel.Alles);
							
							//Bitte erst neu einlesen wenn kopiert wurde sonst gibts in der Datenbank Probleme
							if (ti.Files.ContainsKey(fp))
                                ti.Files.Remove(fp);
                            // The target entry for this key is replaced by one read from the new
                            // Current name, so CheckAndRemove sees the new file; this runs only
                            // once the link exists.
                            ti.AddFile(FileHardLink);
						}

						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyHardlinkCreated"), FileHardLink, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
						#endregion

					}

					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
					// Counted for every source file, copied or unchanged, with its scanned size,
					// so these counts track progress through the list rather than bytes written.
					this.BackupedFiles++;
					this.BackupedBytes += fi.FileData.FileSize;
				}

			}
			catch
			{
				//Fehler beim Kopieren
				throw;
			}



			#region Ordnerstrukturen die gerade kopiert wurden wieder syncron halten
			//Dies muss am Ende passieren da sonst die Verzeichnise wieder beschrieben werden
			try
			{
				this.AddLog(ResManager.Str("CopySyncTimes"), Globals.LogLevel.Alles);
				foreach (string fd in si.Directories.Keys)
				{
					string directory = this.Setting.TargetFolder + "\\Current\\" + this.RelativePath(si.Directories[fd].FullName);
					if (!ti.Directories.ContainsKey(fd))
					{
						// Folders first seen in this run, the roots too, are added to targetInfo so
						// CheckAndRemove and a cached targetInfo do not treat them as unknown.
						ti.Directories.Add(fd, new PribeZa.Tools.IO.DirectoryInfo(directory));
					}

					// Folders without a parent, the scan roots, keep their times in the target.
					if (si.Directories[fd].Parent != null)
					{
						// Times are copied into Current and into the F generation where the folder
						// exists there, and not for paths the source scan could not reach.
						if (PribeZa.Tools.IO.Directory.Exists(directory) && !si.IsFileOrFolderNotReachable(fd))
						{
							this.SetDirInfos(si.Directories[fd], new PribeZa.Tools.IO.DirectoryInfo(directory));
						}

						string toDir = TargetDirectory + this.RelativePath(si.Directories[fd].FullName);
						if (PribeZa.Tools.IO.Directory.Exists(toDir) && !si.IsFileOrFolderNotReachable(fd))
						{

							this.SetDirInfos(si.Directories[fd], new PribeZa.Tools.IO.DirectoryInfo(toDir));
						}
						if (this.AbortRequested) return; // **Abbruch falls gewünscht**
					}
				}
			}
			catch
			{
				//Fehler beim Kopieren
				throw;
			}
			#endregion
		}

		/// <summary>
		/// e.TotalBytesTransferred is a running total for the file, and its difference to
		/// LastProgress is the new piece. Example: totals of 8 MB and then 20 MB add 8 MB and then
		/// 12 MB.
		/// </summary>
		private void File_CopyProgress(object sender, PribeZa.Tools.IO.File.CopyProgressEventArgs e)
		{
                BackupedBytes += e.TotalBytesTransferred - LastProgress;
                _speedCalc.CopiedBytes = e.TotalBytesTransferred - LastProgress;
                LastProgress = e.TotalBytesTransferred;
		}

		//Entfernt gelöschte Dateien und Ordner aus dem aktuellen Stand und Hardlinkt sie ins neue Generationsverzeichnis
		private void CheckAndRemove(TargetInfo ti, SourceInfo si)
		{
			// D generation for this run, sharing the start hour with the F generation.
			string targetFolderD = String.Format(@"{0}\D\{1:yyyyMMddHH}\", this.Setting.TargetFolder, StartTime);

			// Folders gone from the source, by key.
			Dictionary<string, Tools.IO.DirectoryInfo> directoriesToDelete = new Dictionary<string, Tools.IO.DirectoryInfo>();
			// The same keys in the order they were collected, used to delete the folders in
			// reverse.
			List<string> sortDirectoriesToDelete = new List<string>();
            // Every folder whose times are copied into D: the removed folders and each ancestor of
            // a removed file. SortedList keeps the keys ordered, so a parent key comes before the
            // keys that start with it.
            SortedList<string, Tools.IO.DirectoryInfo> touchedDirectories = new SortedList<string, Tools.IO.DirectoryInfo>();
            Dictionary<string, Tools.IO.FileInfo> filesToDelete = new Dictionary<string, Tools.IO.FileInfo>();

            // Each phase has its own catch, so a failure is logged and the later phases still run
            // with what was collected so far.
            try
            {
				#region Ordner die nach unten unerreichbar zu löschende Dateien bzw Ordner enthalten und genauso diese Ordner
                foreach (string f in ti.Directories.Keys)
                {
                    // Paths the source scan marked unreachable are left alone, so a folder that
                    // could not be read is not taken as deleted.
                    if (!si.Directories.ContainsKey(f) && !si.IsFileOrFolderNotReachable(f))
                    {
                        directoriesToDelete.Add(f, ti.Directories[f]);
						sortDirectoriesToDelete.Add(f);
                        touchedDirectories.Add(f, ti.Directories[f]);
                    }


                    if (this.AbortRequested) return; // **Abbruch falls gewünscht**
                }
				#endregion
			}
            catch (Exception e) { this.AddLog("Error while runtime: collect touched folders", Globals.LogLevel.Error, e); }
			try
			{
				#region Dateien die gelöscht werden sollen, sowie die Ordner durch die man die Dateien erreicht
				foreach (string f in ti.Files.Keys)
				{
					if (!si.Files.ContainsKey(f) && !si.IsFileOrFolderNotReachable(f))
					{
						filesToDelete.Add(f, ti.Files[f]);

						// Example: C\data\sub\a.txt splits into C, data, sub and a.txt; the loop
						// adds C\data and C\data\sub and stops before the file name.
						string[] folders = f.Split('\\');
						StringBuilder fname = new StringBuilder();
						int start1 = 0;
						// The first segment is the drive letter or the server_share produced by
						// RelativePath, for example "C" in "C\data\a.txt". It becomes the first
						// path part directly, since TargetInfo holds no entry for it.
						fname.Append(folders[0]); start1++;
						for (int part = start1; part < folders.Length - 1; part++)
						{
							fname.Append((fname.Length > 0 ? "\\" : "") + folders[part]);
							try
							{
								if (!touchedDirectories.ContainsKey(fname.ToString()))
								{
									// An ancestor missing from ti.Directories throws here; it is
									// logged and rethrown, which ends this collection loop, and
									// the outer catch logs it again.
									touchedDirectories.Add(fname.ToString(), ti.Directories[fname.ToString()]);
								}
							}
							catch (Exception e)
							{
								this.AddLog(String.Format("Missing Dir: {0}\n", fname.ToString()), Globals.LogLevel.Error);
								throw e;
							}
						}
					}
					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}
				#endregion
			}
            catch (Exception e) { this.AddLog("Error while runtime: collect files to delete", Globals.LogLevel.Error, e); }
            try
            {
				#region Löschbare Dateien in die Del-Generation verschieben
				foreach (string f in filesToDelete.Keys)
				{
					// FullName has to end with the key, so startPos marks where the key begins and
					// the same relative tail is appended under D. Example: FullName
					// X:\bak\Current\C\data\a.txt with key C\data\a.txt puts the file at
					// D\<hour>\C\data\a.txt.
					int startPos = filesToDelete[f].FullName.Length - f.Length;
					string targetDirectory = targetFolderD + filesToDelete[f].DirectoryName.Substring(startPos);
					string targetPath = targetFolderD + filesToDelete[f].FullName.Substring(startPos);

					if (!PribeZa.Tools.IO.Directory.Exists(targetDirectory))
					{
						try
						{
							this.CreateDirectory(targetDirectory);
							this.AddLog(String.Format(ResManager.Str("DelFolderCreated"), targetDirectory), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderCreated"), targetDirectory, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}

					// Read-only is cleared for the move and set again on the moved file
					// afterwards.
					bool isReadOnly = ((filesToDelete[f].Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
					if (isReadOnly)
					{
						try
						{
							filesToDelete[f].Attributes -= FileAttributes.ReadOnly;
							this.AddLog(String.Format(ResManager.Str("DelFolderRemRO"), filesToDelete[f].FullName), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderRemRO"), filesToDelete[f].FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}

					try
					{
						PribeZa.Tools.IO.File.Move(filesToDelete[f].FullName, targetPath);
						this.AddLog(String.Format(ResManager.Str("DelFolderHardlinkMoved"), filesToDelete[f].FullName, targetPath), Globals.LogLevel.Alles);
					}
					catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderHardlinkMoved"), filesToDelete[f].FullName, targetPath, Environment.NewLine, e.Message), Globals.LogLevel.Error); }

					if (isReadOnly)
					{
						try
						{
							Tools.IO.FileInfo fiMove = new PribeZa.Tools.IO.FileInfo(targetPath);
							fiMove.Attributes |= FileAttributes.ReadOnly;
							this.AddLog(String.Format(ResManager.Str("DelFolderSetRO"), targetPath), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderSetRO"), targetPath, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}

					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}
				#endregion
			}
            catch (Exception e) { this.AddLog("Error while runtime: Deleting files and folders", Globals.LogLevel.Error, e); }

			try
			{
				#region Ordnerstrukturen die kopiert wurden wieder syncron halten
				// Removed folders are created under D even when empty, so the D generation shows
				// deleted folders as well as deleted files.
				foreach (string fd in directoriesToDelete.Keys)
				{
					int startPos = directoriesToDelete[fd].FullName.Length - fd.Length;
					string targetPath = targetFolderD + directoriesToDelete[fd].FullName.Substring(startPos);

					if (!PribeZa.Tools.IO.Directory.Exists(targetPath))
					{
						try
						{
							this.CreateDirectory(targetPath);
							this.AddLog(String.Format(ResManager.Str("DelFolderCreated"), targetPath), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderCreated"), targetPath, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}

					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}
				#endregion
			}
            catch (Exception e) { this.AddLog("Error while runtime: Create Folder in Del-Folder", Globals.LogLevel.Error, e); }
            this.AddLog(ResManager.Str("DelSyncTimes"), Globals.LogLevel.Alles);
            try
            {
                #region Alle durch löschbare Dateien und Ordner erreichbare Ordner - Alten DEL-Ordner in neue Del-Ordner synchron halten
                // Times are taken from each folder before the folders are deleted below, so D
                // keeps their old times; keys are visited in sorted order, parents first.
                foreach (string fd in touchedDirectories.Keys)
                {
                    int startPos = touchedDirectories[fd].FullName.Length - fd.Length;
                    string toDir = targetFolderD + touchedDirectories[fd].FullName.Substring(startPos);
                    this.SetDirInfos(touchedDirectories[fd], new PribeZa.Tools.IO.DirectoryInfo(toDir));
                    if (this.AbortRequested) return; // **Abbruch falls gewünscht**
                }
                #endregion
            }
            catch (Exception e) { this.AddLog(String.Format("Error while runtime: {0}", ResManager.Str("DelSyncTimes")), Globals.LogLevel.Error, e); }

			this.AddLog(ResManager.Str("DelRemoveFolder"), Globals.LogLevel.Alles);
			#region Ordner entsprechend entfernen
			try
			{
				// Walks backwards, so where a parent was collected before its subfolders the
				// subfolders are deleted first. Delete is called here without the recursive flag
				// used elsewhere, and a failure is only logged.
				for (int fd = sortDirectoriesToDelete.Count - 1; fd >= 0; fd--)
				{
					string f = sortDirectoriesToDelete[fd];

					if (PribeZa.Tools.IO.Directory.Exists(directoriesToDelete[f].FullName))
					{
						try
						{
							PribeZa.Tools.IO.Directory.Delete(directoriesToDelete[f].FullName);
							this.AddLog(String.Format(ResManager.Str("DelFolderDeleted"), directoriesToDelete[f].FullName), Globals.LogLevel.Alles);
						}
						catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorDelFolderDeleted"), directoriesToDelete[f].FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
					}

					// The key is dropped from the target information whether or not the delete
					// succeeded.
					ti.Directories.Remove(f);

					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}
				#endregion
			}
            catch (Exception e) { this.AddLog(String.Format("Error while runtime: {0}", ResManager.Str("DelRemoveFolder")), Globals.LogLevel.Error, e); }
			#region Dateinamen entfernen die hardlinked wurden
			try
			{
				foreach (string fd in filesToDelete.Keys)
				{
					// Keeps the target information in step with the moves above; entries are
					// removed for every collected file, also where its move failed.
					ti.Files.Remove(fd);
					if (this.AbortRequested) return; // **Abbruch falls gewünscht**
				}
			}
            catch (Exception e) { this.AddLog("Error while runtime:", Globals.LogLevel.Error, e); }
			#endregion
		}

		//Gibt den Relativen Pfad des aktuellen Laufwerkes zurück, früher auch für alle anderen Konvertiert
		private string RelativePath(string path)
		{
			// Turns an absolute path into the key layout used under Current, F and D. A drive path
			// drops the colon, so C:\data\a.txt gives C\data\a.txt; any other path is taken as a
			// network path, so \\srv\share\dir\a.txt gives srv_share\dir\a.txt and \\srv\share
			// gives srv_share.
			string tp = "";
			if (path.IndexOf(":") == 1)
			{
				tp = path.Substring(0, 1) + path.Substring(2);
			}
			else
			{
				// Substring(2) drops the two leading backslashes; doubled separators further in
				// are collapsed before splitting.
				string[] d = path.Substring(2).Replace("\\\\", "\\").Split('\\');
				tp = d.Length > 2 ? String.Format("{0}_{1}\\{2}", d[0], d[1], String.Join("\\", d, 2, d.Length - 2)) : String.Format("{0}_{1}", d[0], d[1]);
			}

			return tp;
		}

		//Erstellt den Ordner falls er nicht existiert
		private void CreateDirectory(string path)
		{
			// Each level is built and created one at a time. Empty segments, such as those from a
			// trailing backslash, are skipped. The first segment, usually the drive, is taken as
			// is; on a network path "\\server\share" is taken as the first part instead.
			string[] folders = path.Split('\\');
			StringBuilder fname = new StringBuilder(); fname.Append(folders[0]);

			int start = 1;
			// Example: \\srv\share\a splits into two empty parts, srv, share and a; fname becomes
			// \\srv\share and creation starts at a.
			if (path.StartsWith(@"\\")) { fname.Append(@"\\" + folders[2] + "\\" + folders[3]); start = 4; }
			try
			{
				// The loop reads folders[start] before testing the bound, so the path needs at
				// least one segment after its root.
				do
				{
					if (folders[start] != "")
					{
						fname.Append((fname.Length > 0 ? "\\" : "") + folders[start]);
						if (!PribeZa.Tools.IO.Directory.Exists(fname.ToString()))
							PribeZa.Tools.IO.Directory.CreateDirectory(fname.ToString());
					}
					start++;
				} while (start < folders.Length);
			}
			catch (Exception e)
			{ throw e; }
		}

		/// <summary>
		/// Copies the source folder's times onto targetDir through UpdateDirTime; a failure is
		/// logged and does not stop the caller's loop.
		/// </summary>
		private void SetDirInfos(PribeZa.Tools.IO.DirectoryInfo sourceDir, PribeZa.Tools.IO.DirectoryInfo targetDir)
		{
			try
			{
				targetDir.UpdateDirTime(sourceDir);

				this.AddLog(String.Format(ResManager.Str("CopyFolderAttributes"), sourceDir.FullName, targetDir.FullName), Globals.LogLevel.Alles);
			}
			catch (Exception e) { this.AddLog(String.Format(ResManager.Str("ErrorCopyFolderAttributes"), sourceDir.FullName, targetDir.FullName, Environment.NewLine, e.Message), Globals.LogLevel.Error); }
		}
	}
}
