/*
 * Runs the status WebServer on a free loopback port and reads its page over raw TCP. The first
 * test feeds it planned jobs directly and checks the HTML rows, the hidden running table, and the
 * answers to a POST and a malformed request. The second test shows the main window with the status
 * server enabled in the saved settings, clicks Start, and reads the page while the backup runs and
 * again after it ends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PribeZa.Forms;
using PribeZa.Tools;
using RDStatusServer;
using Xunit;

namespace PribeZa.Tests
{
    /// <summary>
    /// The status web page, asked on 127.0.0.1, alone and as the main window starts it.
    /// </summary>
    public class StatusPageTests
    {
        /// <summary>
        /// Port 0 lets the system pick an unused port; the listener is stopped again so the server
        /// can bind that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sends the raw request text and reads until the server closes the connection. A
        /// reply-less close gives "", and the 10 s receive timeout makes a silent server fail the
        /// test instead of hanging it.
        /// </summary>
        static string Send(int port, string request)
        {
            using (var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 }) {
                var stream = client.GetStream();
                var bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                using (var reader = new StreamReader(stream, Encoding.UTF8)) {
                    return reader.ReadToEnd();
                }
            }
        }

        static string Get(int port)
        {
            return Send(port, "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
        }

        [Fact]
        public void PageListsThePlannedJobsAndHidesTheRunningTable()
        {
            var manager = new SettingsManager();
            manager.NextRunningTasks.Add(new Setting("Daily") { StartHour = 7, WaitHour = 24 });
            // A non-ASCII job name checks that the page arrives as UTF-8.
            manager.NextRunningTasks.Add(new Setting("Größer") { StartHour = 22, WaitHour = 6 });
            var server = new WebServer(manager);
            var port = FreePort();
            Assert.True(server.Start(port));
            try {
                var page = Get(port);
                Assert.StartsWith("HTTP/1.1 200 OK", page);
                Assert.Contains("Number of planned backup jobs</td><td>2</td>", page);
                // StartHour 7 is shown as "07:00", and WaitHour as the plain number.
                Assert.Contains("<tr><td>Daily</td><td>07:00</td><td>24</td></tr>", page);
                Assert.Contains("<tr><td>Größer</td><td>22:00</td><td>6</td></tr>", page);
                Assert.Contains("visibility:hidden", page);
                // A POST gets no page, only a closed connection.
                Assert.Equal("", Send(port, "POST / HTTP/1.1\r\nContent-Length: 0\r\n\r\n"));
                // A request without the HTTP version gets no page, and its connection is closed.
                Assert.Equal("", Send(port, "GET /\r\n\r\n"));
            }
            finally {
                server.Stop();
            }
            // After Stop nothing listens on the port, so connecting throws.
            Assert.Throws<SocketException>(() => Get(port));
        }

        [Fact]
        public void MainWindowShowsTheBackupStartedFromItOnTheStatusPage()
        {
            var folder = TestSupport.NewDriveFolder("status");
            TestSupport.Write(TestSupport.LinuxPath(folder) + "/a.txt", "a");
            var port = FreePort();
            Globals.Settings = new SettingsManager { UseStatusServer = true, StatusPort = port };
            var job = TestSupport.NewJob("Shown", TestSupport.NewTargetFolder(), folder);
            Globals.Settings.Settings.Add(job.Name, job);
            Globals.Settings.NextRunningTasks.Add(job);
            // Saving and reloading makes FrmMain read the status settings as from the settings
            // file.
            Globals.SaveSettings();
            Globals.LoadSettings();
            var form = new FrmMain();
            try {
                form.Show();
                // btnStart is a private field of the form, read by reflection.
                var start = (Button)typeof(FrmMain).GetField("btnStart", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                start.PerformClick();

                // The backup hands its first log event to this thread and waits, so it runs on.
                var page = Get(port);
                Assert.Contains("visibility:visible", page);
                Assert.Contains("Running: 'Shown'", page);

                // Pumps window messages for up to 60 s so the backup's events, handed to this
                // thread, can be handled until it ends.
                var end = DateTime.Now.AddSeconds(60);
                while (Globals.BackupManager.IsTaskRunning && DateTime.Now < end) {
                    Application.DoEvents();
                }
                Assert.False(Globals.BackupManager.IsTaskRunning);
                // With no task running, the running table is hidden again.
                Assert.Contains("visibility:hidden", Get(port));
            }
            finally {
                form.Close();
            }
        }
    }
}
