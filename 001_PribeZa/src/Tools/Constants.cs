/*
 * Holds the text templates for the saved settings XML and the HTML status page. Each template
 * marks its slots with uppercase tokens in braces, which other code fills by text replacement. The
 * templates nest. Folder and file elements fill the FOLDER and FILES slots of a setting, and the
 * filled setting elements go into the SETTINGS slot of the manager document. The status page is
 * filled in the same way from job and copy progress values.
 */
using System;

namespace PribeZa.Tools
{
    public static class Constants
    {
        /// <summary>
        /// The outer settings document. It holds the window size and status-server options, and
        /// SETTINGS takes the concatenated setting elements.
        /// </summary>
        public const string SETTINGSMANAGERXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<TaldaTec>\r\n    <Manager>\r\n        <SettingHeight>{SETTINGHEIGHT}</SettingHeight>\r\n        <SettingWidth>{SETTINGWIDTH}</SettingWidth>\r\n        <UseStatusServer>{USESTATUSSERVER}</UseStatusServer>\r\n        <StatusPort>{STATUSPORT}</StatusPort>\r\n    </Manager>\r\n    <Settings>\r\n        {SETTINGS}\r\n    </Settings>\r\n</TaldaTec>\r\n";
        /// <summary>
        /// One backup job. Name and target folder sit in CDATA, so characters such as &lt; or &amp;
        /// need no escaping. FOLDER and FILES take lists of folder and file elements.
        /// </summary>
        public const string SETTINGXML = "<Setting>\r\n    <Name><![CDATA[{NAME}]]></Name>\r\n    <TargetFolder><![CDATA[{TARGETFOLDER}]]></TargetFolder>\r\n    <StartHour>{STARTHOUR}</StartHour>\r\n    <WaitHour>{WAITHOUR}</WaitHour>\r\n    <LogLevel>{LOGLEVEL}</LogLevel>\r\n    <LogToDisk>{LOGTODISK}</LogToDisk>\r\n    <LogNotInMemory>{LOGNOTINMEMORY}</LogNotInMemory>\r\n    <Generations>{GENERATIONS}</Generations>\r\n    <Cache>{CACHE}</Cache>\r\n    <Directories>\r\n        {FOLDER}\r\n    </Directories>\r\n    <Files>\r\n        {FILES}\r\n    </Files>\r\n</Setting>";
        /// <summary>
        /// SELECTED fills the selected attribute, and the path goes in CDATA.
        /// </summary>
        public const string SETTINGFOLDERXML = "<Folder selected=\"{SELECTED}\"><![CDATA[{FOLDER}]]></Folder>";
        public const string SETTINGFILEXML = "<File selected=\"{SELECTED}\"><![CDATA[{FILE}]]></File>";
        /// <summary>
        /// RUNNING is used as a CSS visibility value to show or hide the progress table. OVERALL
        /// and COPIED set bar widths in pixels inside a 100px cell, so a percentage maps directly
        /// to pixels. The script reloads the page every 5000 ms.
        /// </summary>
        public const string SETTINGHTML = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n<html>\r\n<head>\r\n    <title>Backup-Status</title>\r\n    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />\r\n</head>\r\n<body>\r\n    <table border=1>\r\n        <tr><td colspan='2'>Number of planned backup jobs</td><td>{NUMBEROFJOBS}</td></tr>\r\n        <tr><td>Job-Name</td><td>Start time</td><td>Pause hours</td></tr>\r\n        {JOBS}\r\n    </table>\r\n    <br/>\r\n    <table style='visibility:{RUNNING}'>\r\n        <colgroup>\r\n            <col width='*' />\r\n            <col width='108px' />\r\n        </colgroup>\r\n        <tr><td colspan='2'><b>Running: '{JOBNAME}'</b></td></tr>\r\n        <tr><td colspan='2'>Current: '{ACTION}'</td></tr>\r\n        <tr><td>Overall status done:</td><td style='width:100px; border:1px solid black;'><div style='background:green; width:{OVERALL}px'></div></td></tr>\r\n        <tr><td>MB selected to backup</td><td>{MBTOCOPY}</td></tr>\r\n        <tr><td>Copy status done:</td><td style='width:100px; border:1px solid black;'><div style='background:green; width:{COPIED}px'></div></td></tr>\r\n        <tr><td>MB finished</td><td>{MBCOPIED}</td></tr>\r\n        <tr><td>Current transferrate</td><td>{CURRENTSPEED}</td></tr>\r\n        <tr><td>Average transferrate</td><td>{AVGSPEED}</td></tr>\r\n    </table>\r\n    <script language='javascript' type='text/javascript'>\r\n        setTimeout(Reload, 5000);\r\n\r\n        function Reload() {\r\n            window.location = window.location;\r\n        }\r\n    </script>    \r\n</body>\r\n</html>\r\n";
    }
}
