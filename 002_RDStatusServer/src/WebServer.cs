/*
 * Serves a read-only HTML backup status page over plain TCP. Start opens a TcpListener on each
 * address the host name resolves to and runs one thread per listener. Each thread accepts a socket
 * and answers a GET with the page CreateStatus builds, using SendHeader and SendToBrowser. The
 * page combines the scheduled jobs from the settings manager with the progress of
 * CurrentBackupTask, which another party sets and clears. Stop aborts the threads and stops the
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace RDStatusServer
{
    public class WebServer
    {
        #region Properties
        public Int32 Port
        {
            get;
            set;
        }

        /// <summary>
        /// Null means no backup is running, which hides the progress table. Listener threads read
        /// this while its owner changes it, so CreateStatus copies it to a local first.
        /// </summary>
        public PribeZa.Tools.BackupTask CurrentBackupTask
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Listening does not begin until Start is called.
        /// </summary>
        public WebServer(PribeZa.Tools.SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            _listenerThreads = null;
            CurrentBackupTask = null;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Starts the listening threads on the specified port
        /// </summary>
        /// <param name="port">Port to listen on</param>
        /// <returns>Returns true if port listening started</returns>
        public Boolean Start(Int32 port)
        {
            // Kept in Port so that each listener created below binds to the same number.
            Port = port;

            try
            {
                // Listen on all IP addresses the computer uses
                _serverListeners = new List<TcpListener>();

                // One listener per resolved address. If any bind or Start throws, the catch stops
                // the listeners already started and Start returns false, so no threads are
                // created.
                foreach (IPAddress ipAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    var listener = new TcpListener(ipAddress, Port);
                    listener.Start();
                    _serverListeners.Add(listener);
                }
            }
            catch
            {
                foreach (var listener in _serverListeners)
                {
                    try
                    {
                        // Stop failures are ignored so that the remaining listeners still get
                        // stopped.
                        listener.Stop();
                    }
                    catch
                    {
                    }
                }
                _serverListeners = null;
                return (false);
            }

            // Reached only when every listener started. Errors while creating threads are
            // swallowed and Start still returns true.
            _listenerThreads = new List<Thread>();
            try
            {
                foreach (var listener in _serverListeners)
                {
                    // Create a new Thread for our Listener
                    var serverListenerThread = new Thread(new ParameterizedThreadStart(ListenerThread));

                    // Add the thread and the current TcpListener to our parameter
                    List<Object> parameterList = new List<object>();
                    // The thread is passed its own Thread object so that its loop can check
                    // whether an abort was requested.
                    parameterList.Add(serverListenerThread);
                    parameterList.Add(listener);

                    // Pass the Thread and the TcpListener to our Thread start routine
                    serverListenerThread.Start(parameterList);
                    _listenerThreads.Add(serverListenerThread);
                }
            }
            catch
            {
            }

            return (true);
        }

        /// <summary>
        /// Stops the web server
        /// </summary>
        /// <returns>true if ok</returns>
        public Boolean Stop()
        {
            // The null checks let Stop run before Start or run twice. Nulling both lists
            // afterwards makes a second call do nothing and still return true.
            if (_listenerThreads != null)
            {
                foreach (var serverListenerThread in _listenerThreads)
                {
                    serverListenerThread.Abort();
                }
            }
            if (_serverListeners != null)
            {
                foreach (var listener in _serverListeners)
                {
                    listener.Stop();
                }
            }
            _listenerThreads = null;
            _serverListeners = null;
            return (true);
        }

        /// <summary>
        /// Creates the status page string
        /// </summary>
        /// <returns>Returns the current status page</returns>
        /// <remarks>Parts find/replaced in template</remarks>
        private String CreateStatus()
        {
            StringBuilder template = new StringBuilder(
@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html>
<head>
    <title>Backup-Status</title>
    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />
</head>
<body>
    <table border=1>
        <tr><td colspan='2'>Number of planned backup jobs</td><td>{NUMBEROFJOBS}</td></tr>
        <tr><td>Job-Name</td><td>Start time</td><td>Pause hours</td></tr>
        {JOBS}
    </table>
    <br/>
    <table style='visibility:{RUNNING}'>
        <colgroup>
            <col width='*' />
            <col width='108px' />
        </colgroup>
        <tr><td colspan='2'><b>Running: '{JOBNAME}'</b></td></tr>
        <tr><td colspan='2'>Current: '{ACTION}'</td></tr>
        <tr><td>Overall status done:</td><td style='width:100px; border:1px solid black;'><div style='background:green; width:{OVERALL}px'></div></td></tr>
        <tr><td>MB selected to backup</td><td>{MBTOCOPY}</td></tr>
        <tr><td>Copy status done:</td><td style='width:100px; border:1px solid black;'><div style='background:green; width:{COPIED}px'></div></td></tr>
        <tr><td>MB finished</td><td>{MBCOPIED}</td></tr>
        <tr><td>Current transferrate</td><td>{CURRENTSPEED}</td></tr>
        <tr><td>Average transferrate</td><td>{AVGSPEED}</td></tr>
    </table>
    <script language='javascript' type='text/javascript'>
        setTimeout(Reload, 5000);

        function Reload() {
            window.location = window.location;
        }
    </script>    
</body>
</html>
");

            //Part of running overall status
            // Read once, since the backup's end sets the property to null while a page is built.
            PribeZa.Tools.BackupTask currentBackupTask = CurrentBackupTask;
            // With no task the table is hidden, and its other placeholders stay as literal text
            // because the block below is skipped.
            template.Replace("{RUNNING}", currentBackupTask != null ? "visible" : "hidden");
            if (currentBackupTask != null)
            {
                template.Replace("{JOBNAME}", currentBackupTask.Setting.Name);
                template.Replace("{ACTION}", currentBackupTask.BackupStep);
                template.Replace("{OVERALL}", currentBackupTask.BackupProgress.ToString());

                // The result is the pixel width of a bar 100px wide. The +1 in the divisor keeps a
                // zero BackupBytes from dividing by zero. Example: 50 of 100 bytes gives 5000 /
                // 101 ≈ 49.5, which rounds to 50.
                Int32 copied = (Int32)Math.Round((Decimal)(currentBackupTask.BackupedBytes * 100) / (currentBackupTask.BackupBytes + 1), 0);
                template.Replace("{COPIED}", copied.ToString());

                // Integer division truncates, so 1,572,864 bytes shows as 1 MB.
                Int64 mbcopy = currentBackupTask.BackupBytes / 1024L / 1024L;
                Int64 mbdone = currentBackupTask.BackupedBytes / 1024L / 1024L;

                template.Replace("{MBCOPIED}", String.Format("{0:#,##0} MB", mbdone));
                template.Replace("{MBTOCOPY}", String.Format("{0:#,##0} MB", mbcopy));

                template.Replace("{CURRENTSPEED}", String.Format("{0:#,##0} MB", currentBackupTask.Transferrate));
                template.Replace("{AVGSPEED}", String.Format("{0:#,##0} MB", currentBackupTask.AverageTransferrate));
            }

            //Part of schedule list
            template.Replace("{NUMBEROFJOBS}", _settingsManager.NextRunningTasks.Count.ToString());

            StringBuilder jobs = new StringBuilder();
            // {1:00} pads the hour to two digits, so StartHour 7 shows as 07:00.
            String template2 = "<tr><td>{0}</td><td>{1:00}:00</td><td>{2}</td></tr>";
            foreach (var setting in _settingsManager.NextRunningTasks)
            {
                jobs.AppendFormat(template2, setting.Name, setting.StartHour, setting.WaitHour);
            }
            template.Replace("{JOBS}", jobs.ToString());

            return (template.ToString());
        }

        /// <summary>
        /// Listener thread, handles incoming requests and returns the status page
        /// </summary>
        /// <param name="parametersList">Parameters passed to thread listener</param>
        private void ListenerThread(Object parametersList)
        {
            // Unpacks the list that Start built: the thread at index 0 and the listener at index
            // 1.
            var parameters = (List<Object>)parametersList;
            Thread serverListenerThread = (Thread)parameters[0];
            TcpListener listener = (TcpListener)parameters[1];
            while (true)
            {
                Socket mySocket = null;
                try
                {
                    // Blocks until a client connects. Each request gets a new socket, which is
                    // closed after a single reply.
                    mySocket = listener.AcceptSocket();

                    if (mySocket.Connected == true)
                    {

                        // One Receive call of at most 1024 bytes is all that is read of the
                        // request. The decoded string always spans the full 1024 characters,
                        // including any unused zero bytes.
                        Byte[] bReceive = new Byte[1024];
                        mySocket.Receive(bReceive, bReceive.Length, SocketFlags.None);
                        String sBuffer = Encoding.ASCII.GetString(bReceive);
                        // Any method other than GET is closed without a response.
                        if (sBuffer.Substring(0, 3) != "GET")
                        {
                            mySocket.Close();
                            continue;
                        }

                        // Searching from index 1 finds the version token on the request line, and
                        // its 8 characters (for example "HTTP/1.1") are echoed in the status line.
                        Int32 iStartPos = sBuffer.IndexOf("HTTP", 1);
                        String sHttpVersion = sBuffer.Substring(iStartPos, 8);
                        String page = CreateStatus();
                        // The length is the UTF-8 byte count of the page, which matches the bytes
                        // SendToBrowser(String) sends. The character count would be too small for
                        // non-ASCII job names.
                        SendHeader(sHttpVersion, "", Encoding.UTF8.GetByteCount(page), " 200 OK", ref mySocket);
                        SendToBrowser(page, ref mySocket);
                        mySocket.Close();
                    }
                }
                catch
                {
                    // Abort raises ThreadAbortException inside AcceptSocket; the state check lets
                    // the loop end then, while any other failure only drops the current request,
                    // closing its socket, and keeps listening.
                    if (mySocket != null)
                        mySocket.Close();
                    if (serverListenerThread.ThreadState == System.Threading.ThreadState.AbortRequested)
                    {
                        //Thread not longer needed
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// statusCode is appended directly after the version, so it must carry its own leading
        /// space, as " 200 OK" does. The blank line after Content-Length ends the header block.
        /// </summary>
        private void SendHeader(String httpVersion, String mimeHeader, Int32 totBytes, String statusCode, ref Socket socket)
        {
            StringBuilder strBuilder = new StringBuilder();

            // if mimeHeader passed is empty then use the default value
            if (mimeHeader.Length == 0)
                mimeHeader = "text/html"; // Default mime type

            // Build the header string
            strBuilder.Append(httpVersion + statusCode + "\r\n");
            // Every response carries the same fixed headers. no-store keeps browsers from caching
            // the page, because the page script reloads it every five seconds.
            strBuilder.Append("Server: RDWinBackuService\r\n");
            strBuilder.Append("Content-Type: " + mimeHeader + "\r\n");
            strBuilder.Append("Cache-Control: no-store, no-cache\r\n");
            strBuilder.Append("Accept-Ranges: bytes\r\n");
            strBuilder.Append("Content-Length: " + totBytes + "\r\n\r\n");

            // Convert the header to a Byte Array and send it to the browser
            SendToBrowser(Encoding.ASCII.GetBytes(strBuilder.ToString()), ref socket);
        }

        public void SendToBrowser(String data, ref Socket mySocket)
        {
            // Encodes as UTF-8 to match the page's meta charset and the byte count given in
            // SendHeader.
            SendToBrowser(Encoding.UTF8.GetBytes(data), ref mySocket);
        }

        /// <summary>
        /// Nothing is sent if the socket has already disconnected. Send errors are swallowed, so
        /// the caller goes on to close the socket either way.
        /// </summary>
        public void SendToBrowser(Byte[] data, ref Socket mySocket)
        {
            try
            {
                if (mySocket.Connected == true)
                {
                    mySocket.Send(data, data.Length, SocketFlags.None);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Private instance member variables
        /// <summary>
        /// The listeners are set in Start and cleared in Stop. Each one is paired with the thread
        /// at the same position in _listenerThreads.
        /// </summary>
        private List<TcpListener> _serverListeners;
        private List<Thread> _listenerThreads;
        /// <summary>
        /// Read on every request, so the job table reflects the current NextRunningTasks.
        /// </summary>
        private PribeZa.Tools.SettingsManager _settingsManager;
        #endregion
    }
}
