/*
 * Runs one backup task at a time and relays its progress to callers. StartTaskNow builds a
 * BackupTask from a Setting, subscribes to its finish and log events, and starts it. NewLogEntry
 * mirrors the task's log into the shared LogManager and raises LogEvent at a throttled rate.
 * TaskFinished flushes the log a last time, raises BackupFinished and clears the task.
 * RunningSetting doubles as the running flag, so the status getters only work between a start and
 * the finish callback.
 */
using System;

namespace PribeZa.Tools {

	public class BackupManager {
		public Setting			RunningSetting { get; set; }
		private LogManager		_logMananager;
		private EventHandler		_backupStarted;
		private EventHandler		_backupFinished;
		private EventHandler<LogEventInfo>	_logEvent;
		private DateTime		_lastLogEvent;

		public BackupTask		BackupTask { get; set; }

		public BackupManager() {
			_logMananager = new LogManager();
		}

		// External Start Task
		public void StartTaskNow(Setting setting) {
			try {
				RunningSetting = setting;
				BackupTask = new BackupTask(setting);
				BackupTask.BackupFinished += TaskFinished;
				if (setting.LogLevel != Globals.LogLevel.None) {
					BackupTask.NewLogEntry += NewLogEntry;
					_lastLogEvent = DateTime.Now;
					// TimeSpan ticks are 100 ns, so 20000000 ticks is 2 seconds: a start at second
					// 5 stores second 3, so an entry arriving in that same second raises LogEvent.
					_lastLogEvent = _lastLogEvent.Subtract(new TimeSpan(20000000));	// receive first log of this task ergo start with 2 seconds back from now
				}
				BackupTask.Start();
				if (_backupStarted != null)
					_backupStarted(this, new EventArgs());
			} catch (Exception e) {
				Globals.WriteExceptionToLog(e);
				throw e;
			}
		}

		// External stop
		public void StopTaskNow() {
			if (IsTaskRunning)
				BackupTask.Stop();
		}

		// Task has finished. Flush log and release backuptask
		private void TaskFinished(object sender, EventArgs e) {
			if (BackupTask.Setting.LogLevel != Globals.LogLevel.None) {
				// The log is handed to LogManager unless both LogToDisk and LogNotInMemory are
				// set.
				if ((!BackupTask.Setting.LogToDisk) || (!BackupTask.Setting.LogNotInMemory)) {
					_logMananager.SetLog(BackupTask.Setting, BackupTask.StartTime, BackupTask.Log);
					if (_logEvent != null)
						_logEvent.Invoke(this, new LogEventInfo(BackupTask.Setting, string.Format("{0:yyyyMMddHH}", BackupTask.StartTime)));
				}
			}
			// BackupFinished is raised before the fields are cleared, so its handlers can still
			// read RunningSetting and the status getters.
			if (_backupFinished != null)
				_backupFinished(this, new EventArgs());
			BackupTask = null;
			RunningSetting = null;
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
			GC.WaitForPendingFinalizers();
		}

		// New LogEntry arrived
		private void NewLogEntry(object sender, EventArgs e) {
			// The key has hour resolution, so runs of the same setting that start within one hour
			// share a LogManager entry.
			string k = string.Format("{0:yyyyMMddHH}", BackupTask.StartTime);
			if (!_logMananager.HasLog(BackupTask.Setting, k)) {
				_logMananager.SetLog(BackupTask.Setting, BackupTask.StartTime, BackupTask.Log);
			}
			// Raise LogEvent at most once per second, let's save some cpu time
			if (_lastLogEvent.Second != DateTime.Now.Second) {
				if (_logEvent != null) {
					_logMananager.SetLog(BackupTask.Setting, BackupTask.StartTime, BackupTask.Log);
					_logEvent.Invoke(this, new LogEventInfo(BackupTask.Setting, string.Format("{0:yyyyMMddHH}", BackupTask.StartTime)));
				}
				_lastLogEvent = DateTime.Now;
			}
		}

		// Get Status Properties from backuptask
		public bool IsTaskRunning {
			get { return (RunningSetting != null); }
		}

		/// <summary>
		/// BackupTask is dereferenced directly, so this and the other status getters need
		/// IsTaskRunning to be true.
		/// </summary>
		public string BackupStep {
			get { return BackupTask.BackupStep; }
		}

		public int BackupProgress {
			get { return BackupTask.BackupProgress; }
		}

		public Int64 BackupBytes {
			get { return BackupTask.BackupBytes; }
		}

		public Int64 BackupedBytes {
			get { return BackupTask.BackupedBytes; }
		}

		public Int64 Transferrate {
			get { return BackupTask.Transferrate; }
		}

		public Int64 AverageTransferrate {
			get { return BackupTask.AverageTransferrate; }
		}

		public LogManager LogManager {
			get { return _logMananager; }
		}

		// Get/Set BackupTask Properties
		public EventHandler BackupStarted {
			get { return _backupStarted; }
			set { _backupStarted = value; }
		}

		public EventHandler BackupFinished {
			get { return _backupFinished; }
			set { _backupFinished = value; }
		}

		public EventHandler<LogEventInfo> LogEvent {
			get { return _logEvent; }
			set { _logEvent = value; }
		}

		public class LogEventInfo : EventArgs {
			public Setting setting;
			public string timeKey;

			public LogEventInfo(Setting s, string tk)
				: base() {
				setting = s;
				timeKey = tk;
			}
		}
	}
}
