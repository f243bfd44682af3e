/*
 * Stores one log text per setting and per clock hour in a two-level map: the outer key is the
 * setting's Name, the inner SortedList key is the start time formatted as yyyyMMddHH. SetLog
 * creates the inner list on demand and replaces any log already stored for that hour. RemoveLog
 * drops a setting entirely once its last log is gone, so GetSettingNames only reports settings
 * that still hold logs. GetLog and RemoveLog index without checking, so callers should test with
 * HasLog first.
 */
using System;
using System.Collections.Generic;

namespace PribeZa.Tools
{
	public class LogManager
	{
		private Dictionary<string, SortedList<string, string>> _logLists;

		public LogManager()
		{
			_logLists = new Dictionary<string, SortedList<string, string>>();
		}

		public void SetLog(Setting setting, DateTime startTime, string log)
		{
			string settingKey = setting.Name;
			if (!_logLists.ContainsKey(settingKey)) {
				_logLists.Add(settingKey, new SortedList<string, string>());
			}
			SortedList<string, string> logList = _logLists[settingKey];

			// Two start times within the same clock hour give the same key, so the later log
			// overwrites the earlier; the fixed-width digits make string order match time order.
			string logKey = String.Format("{0:yyyyMMddHH}", startTime);

			if (!logList.ContainsKey(logKey)) {
				logList.Add(logKey, log);
			} else {
				logList[logKey] = log;
			}
		}

		public string GetLog(Setting setting, string startKey)
		{
			// Throws KeyNotFoundException if the setting has no logs or the key is absent.
			SortedList<string, string> logList = _logLists[setting.Name];
			return logList[startKey];
		}

		public bool HasLog(Setting setting, string startKey)
		{
			if (!_logLists.ContainsKey(setting.Name)) {
				return false;
			}
			return _logLists[setting.Name].ContainsKey(startKey);
		}

		public void RemoveLog(Setting setting, string startKey)
		{
			SortedList<string, string> logList = _logLists[setting.Name];
			logList.Remove(startKey);
			if (logList.Count == 0) {
				_logLists.Remove(setting.Name);
			}
		}

		public string[] GetSettingNames()
		{
			string[] ret = new string[_logLists.Count];
			int i = 0;
			foreach (string item in _logLists.Keys) {
				ret[i] = item;
				i++;
			}

			return ret;
		}

		public string[] GetStartKeys(Setting setting)
		{
			if (!_logLists.ContainsKey(setting.Name)) {
				return new string[]{};
			}

			SortedList<string, string> logList = _logLists[setting.Name];
			string[] ret = new string[logList.Count];
			int i = 0;
			// SortedList yields keys in ascending order, so the array runs oldest hour first.
			foreach (string key in logList.Keys) {
				ret[i] = key;
				i++;
			}
			return ret;
		}
	}
}
