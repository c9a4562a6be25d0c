/*
 * Tests the alarm state list, the alarm-log and operation-log searches, and host name resolution.
 * The searches run asynchronously, so Run blocks until a search raises its end event and then
 * hands back the event's argument. Log files are served by FakeFtpServer, a small passive-mode FTP
 * server on a loopback port; its folder must be filled with Put before a search starts. Each main
 * server address comes from FreePort, where nothing listens, so a search can only finish by
 * falling over to the backup. FireAlarmTests also use FreePort, Run and FakeFtpServer.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ASM970.Lib.Alarm;
using ASM970.Lib.AlarmLog;
using ASM970.Lib.OpeLogSearch;
using ASM970.Lib.OperationLog;
using ASM970.Lib.ResolveHost;
using ASM970.Lib.XML;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Alarms, the operation log, the alarm/operation-log searches.
    /// </summary>
    public class AlarmAndLogTests
    {
        [Fact]
        public void SetAlarmState_KeepsRaisedAlarms_UpdatesKnownOnes_AndDropsReleasedOnes()
        {
            ClsAlarm alm = new ClsAlarm();
            // The first call lists IDs 10, 11 and 12, each with state 1 and the source types 0, 3
            // and 6.
            alm.setAlarmState(new[] { 10, 11, 12 }, new short[] { 1, 1, 1 }, new short[] { 0, 3, 6 });
            // ID 10 is absent from this call but stays with its first values. ID 11 takes its new
            // state and source, ID 12 is dropped because its new state is Released, and ID 13 is
            // added.
            alm.setAlarmState(new[] { 11, 12, 13 }, new short[] { (short)AlarmStatus.Executed, (short)AlarmStatus.Released, (short)AlarmStatus.Occurred }, new short[] { 3, 6, 1 });

            // The new ID 13 follows the kept entries, so the list keeps its earlier order and new
            // alarms go at the end.
            Assert.Equal(new[] { 10, 11, 13 }, alm.AlarmList.Select(a => a.nAlarmID));
            Assert.Equal(new short[] { 1, 3, 1 }, alm.AlarmList.Select(a => a.nAlarmState));
            Assert.Equal(new short[] { 0, 3, 1 }, alm.AlarmList.Select(a => a.nSourceType));
        }

        [Fact]
        public void AlarmLogSearch_EndsWithTheMatchingRecordsAndTheirCount_FromTheBackupWhenTheMainIsDown()
        {
            using (FakeFtpServer ftp = new FakeFtpServer())
            {
                // Of the five lines, only the 10:00:00 and 11:00:00 lines for ID 5 match: 09:59:59
                // is before the start, 11:00:01 is after the end, and 10:30:00 has ID 6. The
                // 11:00:00 line shows that the end time is inclusive.
                ftp.Put("AlarmLog/AlarmLog_20240501.log",
                        "2024/05/01 09:59:59,5,1,0\n2024/05/01 10:00:00,5,1,0\n2024/05/01 10:30:00,6,1,0\n2024/05/01 11:00:00,5,2,0\n2024/05/01 11:00:01,5,1,0\n");
                ClsAlarmlog search = new ClsAlarmlog();
                // Maps logical ID 5 to its display text; the expected result shows that text
                // trimmed to "Gate" and appended to each line.
                search.SetAlarmInfoXml(new ResultDat { ErrorCode = 0, XmlData = "<Root><Alarm LogicalID=\"5\" Display=\" Gate \"/></Root>" });

                ClsAlarmlog.SearchEndArg end = Run<ClsAlarmlog.SearchEndArg>(done =>
                {
                    // The handler is attached before StartSearch, so an end event raised early is
                    // not missed.
                    search.onAlarmlogSearchEnd += arg => done(arg);
                    // The main address has no listener, so the records can only come from the
                    // backup. A return value of 0 means the search has started, and the final
                    // argument 2 shows up as the second field of each result line.
                    Assert.Equal(0, search.StartSearch(new[] { "127.0.0.1:" + FreePort(), ftp.Address }, new ArrayList { 5 },
                                                       new DateTime(2024, 5, 1, 10, 0, 0), new DateTime(2024, 5, 1, 11, 0, 0), 2));
                });

                Assert.Equal(2, end.Count);
                // Each result line holds the time, the final StartSearch argument, the file's
                // remaining fields and the display text, and each line ends with a newline.
                Assert.Equal("2024/05/01 10:00:00,2,5,1,0,Gate" + Environment.NewLine + "2024/05/01 11:00:00,2,5,2,0,Gate" + Environment.NewLine, end.Result);
            }
        }

        [Fact]
        public void AlarmLogSearch_NoServerReachable_EndsWithCountMinusOne()
        {
            ClsAlarmlog search = new ClsAlarmlog();
            // Neither server can be used: the main has no listener and the backup is null.
            // SetSearchGlobal stores these values for StartSearchGlobal, which takes only the time
            // range.
            search.SetSearchGlobal(new[] { "127.0.0.1:" + FreePort(), null }, new ArrayList { 1 }, 1, null);

            ClsAlarmlog.SearchEndArg end = Run<ClsAlarmlog.SearchEndArg>(done =>
            {
                search.onAlarmlogSearchEnd += arg => done(arg);
                Assert.Equal(0, search.StartSearchGlobal(DateTime.Today, DateTime.Now));
            });

            // A Count of -1 marks a search that reached no server, unlike 0, which would mean no
            // match.
            Assert.Equal(-1, end.Count);
        }

        [Fact]
        public void OperationLogSearch_FindsTheWrittenOperationsOfTheAskedType()
        {
            // A fresh token lets the assertion find only the line written by this run in a log
            // shared with earlier runs.
            string target = Guid.NewGuid().ToString("N");
            clsCtrlOpeLog.Seq.TourPanel.Write(clsCtrlOpeLog.Seq.TourPanel.OpeType.PLAY, false, target);
            // An entry of another type is written on purpose; it must not pass the TourPanel
            // filter.
            clsCtrlOpeLog.Other.OtherCont.Write(clsCtrlOpeLog.Other.OtherCont.OpeType.Exit, false);
            using (FakeFtpServer ftp = new FakeFtpServer())
            {
                // Copies today's local operation log into the server folder, under a subfolder
                // named after this machine.
                ftp.Put("OpeLog/" + Environment.MachineName + "/" + Path.GetFileName(TodaysOpeLog()), File.ReadAllText(TodaysOpeLog()));
                ClsOpeLogSearch search = new ClsOpeLogSearch();
                // The fake server is the main and the backup is null. The 3 shows up in the
                // expected line, and "TourPanel" is the type filter.
                search.SetSearchParam(new[] { ftp.Address, null }, 3, new[] { "TourPanel" }, null, null);

                ClsOpeLogSearch.SearchEndArg end = Run<ClsOpeLogSearch.SearchEndArg>(done =>
                {
                    search.onOpelogSearchEnd += arg => done(arg);
                    // The end is set a minute ahead, so entries written moments ago fall inside
                    // the range.
                    Assert.Equal(0, search.StartSearch(DateTime.Today, DateTime.Now.AddMinutes(1)));
                });

                string[] lines = end.Result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Count must equal the number of non-empty result lines.
                Assert.Equal(lines.Length, end.Count);
                Assert.All(lines, l => Assert.Contains(",TourPanel,", l));
                Assert.Contains(lines, l => l.EndsWith(",3," + clsCtrlOpeLog.GetNDConvProcParam() + ",TourPanel,PLAY," + target + ",OK"));
            }
        }

        [Fact]
        public void ResolveHostName_GivesAnIPv4Address_AndFailsOnANameThatCannotResolve()
        {
            ClsResolveHostName resolver = new ClsResolveHostName();
            string ip = "";

            // localhost must resolve to the IPv4 loopback address even where name resolution lists
            // an IPv6 address first.
            Assert.True(resolver.ResolveHostName("localhost", 5000, ref ip));
            Assert.Equal("127.0.0.1", ip);
            // The .invalid top-level name is reserved and never resolves, so this call must return
            // false.
            Assert.False(resolver.ResolveHostName("no-such-host.invalid", 5000, ref ip));
        }

        private static string TodaysOpeLog()
        {
            // Builds the name from today's date in yyyyMMdd form inside the operation log folder.
            return Path.Combine(clsCtrlOpeLog.GetOpeLogFolderPath(), "OpeLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The listener is stopped at once, so
            // connections to that port are refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a search and waits (at most 30 s) for its end event.</summary>
        internal static T Run<T>(Action<Action<T>> start) where T : class
        {
            // The handler fires on the search's thread. Setting the event after storing the result
            // makes the value visible once Wait returns.
            T result = null;
            using (ManualResetEventSlim ended = new ManualResetEventSlim())
            {
                start(arg => { result = arg; ended.Set(); });
                // A search that never ends fails here after 30 seconds instead of blocking the
                // test run.
                Assert.True(ended.Wait(30000), "search did not end");
            }
            return result;
        }

        /// <summary>
        /// A small passive-mode FTP server on a free loopback port, serving a temporary folder.
        /// </summary>
        internal sealed class FakeFtpServer : IDisposable
        {
            private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Each instance gets its own temporary folder, which Dispose deletes with everything
            /// in it.
            /// </summary>
            private readonly string m_root = Path.Combine(Path.GetTempPath(), "ftp" + Guid.NewGuid().ToString("N"));

            public FakeFtpServer()
            {
                m_listener.Start();
                // A background thread does not keep the test process alive if it is blocked in
                // AcceptTcpClient.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Address
            {
                // Returns host:port, the same form the searches take for their server addresses.
                get { return "127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port; }
            }

            public void Put(string path, string text)
            {
                // The path is relative to the server root, and any missing folders are created.
                string file = Path.Combine(m_root, path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }

            public void Dispose()
            {
                // Stopping the listener makes the blocked AcceptTcpClient throw, which ends Serve
                // through its catch block.
                m_listener.Stop();
                Directory.Delete(m_root, true);
            }

            private void Serve()
            {
                try
                {
                    // Clients are served one at a time, so a second connection waits until the
                    // current session quits or drops.
                    while (true)
                    {
                        using (TcpClient client = m_listener.AcceptTcpClient())
                        {
                            Session(client.GetStream());
                        }
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            }

            private void Session(NetworkStream stream)
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                Action<string> reply = text => { byte[] b = Encoding.ASCII.GetBytes(text + "\r\n"); stream.Write(b, 0, b.Length); };
                string cwd = "/";
                TcpListener data = null;
                reply("220 ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The command is the first word in upper case, and the argument is everything
                    // after the first space.
                    string cmd = line.Split(' ')[0].ToUpperInvariant();
                    string arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
                    // A relative argument is joined to the current folder; for example, in
                    // "/AlarmLog", "RETR a.log" becomes "/AlarmLog/a.log".
                    string full = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
                    string local = Path.Combine(m_root, full.TrimStart('/'));
                    switch (cmd)
                    {
                        case "USER": reply("331 password"); break;
                        case "PASS": reply("230 logged in"); break;
                        case "PWD": reply("257 \"" + cwd + "\""); break;
                        // Any folder is accepted without checking; a missing path only fails at
                        // the next RETR or NLST.
                        case "CWD": cwd = full; reply("250 ok"); break;
                        case "PASV":
                            // Each PASV opens a new data listener, which the following transfer
                            // accepts.
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            int port = ((IPEndPoint)data.LocalEndpoint).Port;
                            // The port goes out as a high byte and a low byte; for example, 50000
                            // is sent as 195,80, because 195*256 + 80 = 50000.
                            reply("227 passive (127,0,0,1," + (port >> 8) + "," + (port & 255) + ")");
                            break;
                        case "RETR":
                        case "NLST":
                            // NLST sends the entry names separated by CRLF, while RETR sends the
                            // file's bytes unchanged.
                            bool isDir = cmd == "NLST";
                            if (isDir ? !Directory.Exists(local) : !File.Exists(local))
                            {
                                // A missing file or folder returns 550 and sends no data.
                                reply("550 not found");
                                break;
                            }
                            byte[] body = isDir ? Encoding.UTF8.GetBytes(string.Join("\r\n", Directory.GetFileSystemEntries(local).Select(Path.GetFileName)) + "\r\n")
                                                : File.ReadAllBytes(local);
                            reply("150 opening");
                            // Closing the data connection after writing marks the end of the
                            // transfer for the client.
                            using (TcpClient dc = data.AcceptTcpClient())
                            {
                                dc.GetStream().Write(body, 0, body.Length);
                            }
                            // The data listener is stopped after each transfer, so every transfer
                            // needs a new PASV.
                            data.Stop();
                            reply("226 done");
                            break;
                        case "QUIT": reply("221 bye"); return;
                        // Any other command, such as TYPE, gets a plain 200, so clients can carry
                        // on.
                        default: reply("200 ok"); break;
                    }
                }
            }
        }
    }
}
