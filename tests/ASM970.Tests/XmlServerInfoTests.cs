/*
 * Runs XMLServerInfo against a real XmlServer process that serves a temporary copy of the sample
 * folder on a free loopback port. The constructor copies the folder, picks a port, starts the
 * server (through the mono command when the tests run on Mono), then polls serverinfo.xml until
 * the server answers before building the shared m_xs with user 0. xUnit makes a new instance for
 * each test, so every test gets its own server, folder and port. Dispose stops the server, clears
 * m_xs's cache and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Settings from the XML server: XMLServerInfo against the XmlServer stand-in (a copy of its
    /// sample folder, started as a process on a free port).
    /// </summary>
    public class XmlServerInfoTests : IDisposable
    {
        private readonly string m_folder;
        private readonly int m_port;
        private readonly Process m_server;
        private readonly XMLServerInfo m_xs;

        public XmlServerInfoTests()
        {
            // The stand-in and its sample folder are copied beside the tests by the project reference.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XmlServer.exe");
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XmlServerSample");
            // A Guid in "N" form gives each instance its own folder, so tests that edit server
            // files never share them.
            m_folder = Path.Combine(Path.GetTempPath(), "xmlserver-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // The remainder after the sample path keeps its leading separator, e.g.
                // sample/1/structure4.xml becomes m_folder/1/structure4.xml. Plain concatenation
                // is used because Path.Combine would treat that remainder as rooted.
                string dest = m_folder + file.Substring(sample.Length);
                // File.Copy does not create missing directories, so nested folders such as "1" are
                // made first.
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(file, dest);
            }

            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so the server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            m_port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // The Mono.Runtime type exists only under Mono. There the exe is passed as the first
            // argument to mono, ahead of the folder and port.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string args = "\"" + m_folder + "\" " + m_port;
            m_server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // This polls up to 100 times, 100 ms apart, so it waits about ten seconds for the
            // first successful response.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    WebRequest.Create("http://127.0.0.1:" + m_port + "/serverinfo.xml").GetResponse().Close();
                    break;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }

            // m_xs is built only after the poll, so it can meet a running server.
            m_xs = NewInfo(0);
        }

        public void Dispose()
        {
            // The ServerDown test may already have killed the server. Kill on an exited process
            // throws, so it is skipped.
            if (!m_server.HasExited)
            {
                m_server.Kill();
            }
            m_server.WaitForExit(5000);
            // This removes the cache kept under LocalApplicationData for this address and port,
            // which would otherwise outlive the temporary folder.
            m_xs.clearCacheFile();
            Directory.Delete(m_folder, true);
        }

        private XMLServerInfo NewInfo(int userID)
        {
            // The address, port and user must be set before makePathXMLFiles, which works from
            // them.
            XMLServerInfo xs = new XMLServerInfo { IpAddr = "127.0.0.1", PortNo = m_port, UserID = userID };
            xs.makePathXMLFiles();
            return xs;
        }

        [Fact]
        public void getStructureList_ReturnsTheUnitsStructureLists_AndLooksUpRecorderOfCamera()
        {
            Assert.Equal(1, m_xs.UnitID);
            Assert.Equal(new short[] { 1 }, m_xs.UnitIdList);
            Assert.Equal("127.0.0.1", m_xs.MainIPA);

            // In these tests list 4 holds Camera elements, 5 recorders and 7 alarms.
            ResultDat cams = m_xs.getStructureList(4, 0, m_xs.UnitID);
            Assert.Equal(0, cams.ErrorCode);
            Assert.Equal(4, XElement.Parse(cams.XmlData).Descendants("Camera").Count());

            // The analog camera 4 is recorded on recorder 1, channel 2.
            Assert.Equal(1, m_xs.getRecorderID(1, 4));
            // An unknown camera gives -1 from getRecorderID and null from getRecorderInfo.
            Assert.Equal(-1, m_xs.getRecorderID(1, 99));
            Assert.Equal((int)DeviceType.Analog, m_xs.getRecorderInfo(1, 4).DeviceType);
            Assert.Null(m_xs.getRecorderInfo(1, 99));

            // The network camera 2 on recorder 2, channel 1: the recorder's connection and type.
            clsRecorder rec = m_xs.getRecorderInfo(1, 2);
            // Comparing object arrays checks all four recorder fields in one assertion.
            Assert.Equal(new object[] { 1, 4, "127.0.0.2", 8102 }, new object[] { rec.ChNo, rec.DeviceType, rec.IPAddr, rec.PortNo });

            // A unit the server does not know.
            Assert.Equal(-1, m_xs.getStructureList(4, 0, 2).ErrorCode);
        }

        [Fact]
        public void writeHealthCheckStatus_SavedStatusIsReadBack()
        {
            int status;
            // No status has been written yet, so the lookup fails.
            Assert.False(m_xs.getHlsStsCamFromXML(1, 3, out status));

            // Writing back the server's own status makes the camera and recorder entries readable.
            m_xs.writeHealthCheckStatus(1, m_xs.getHealthCheckStatus(1));

            Assert.True(m_xs.getHlsStsCamFromXML(1, 3, out status));
            Assert.Equal(1, status);
            Assert.True(m_xs.getHlsStsRecFromXML(1, 1, out status));
            Assert.Equal(0, status);
            Assert.False(m_xs.getHlsStsCamFromXML(1, 99, out status));

            // The health job keys devices by "IPA:Port"; an analog camera has no address.
            Assert.Equal("127.0.0.1:8001", m_xs.getCamIPAndPort(1, 1));
            Assert.Equal(string.Empty, m_xs.getCamIPAndPort(1, 4));
        }

        [Fact]
        public void MonitorLayout_SavedPerMonitorWindow_IsReadBackAtLogin()
        {
            MonitorState saved = new MonitorState();
            // Index 1 is window 2. CCNumber and MonitorWindowNumber pick the slot that makeFile
            // writes.
            saved.ViewDiv[1] = 4;
            saved.DispPatern[1] = 2;
            m_xs.CCNumber = 2;
            m_xs.MonitorWindowNumber = 2;
            m_xs.makeFile(saved);

            MonitorState read = m_xs.getMonitorState();

            // Window 2 keeps its split; window 1 was never saved and starts undivided.
            Assert.Equal(new short[] { 1, 4, 1, 1 }, read.ViewDiv);
            Assert.Equal(new short[] { 0, 2, 0, 0 }, read.DispPatern);
        }

        [Fact]
        public void ServerDown_CachedCopiesAreUsed_OtherReadsFail()
        {
            // This first read fetches the recorder list from the server and keeps a cached copy.
            string recorders = m_xs.getStructureList(5, 0, 1).XmlData;
            Assert.True(m_xs.IsASM970Setup);

            // Killing the server makes every later read take the offline path.
            m_server.Kill();
            m_server.WaitForExit(5000);

            ResultDat cached = m_xs.getStructureList(5, 0, 1);
            Assert.Equal(0, cached.ErrorCode);
            Assert.Equal(recorders, cached.XmlData);
            // List 7 was never fetched, so no copy exists and the read fails with an empty result.
            ResultDat alarms = m_xs.getStructureList(7, 0, 1);
            Assert.Equal(-1, alarms.ErrorCode);
            Assert.Equal(string.Empty, alarms.XmlData);
            Assert.Equal(string.Empty, m_xs.getHealthCheckStatus(1));
            Assert.Equal(string.Empty, m_xs.getControllerDate);

            // A new session on the same server reads the cached server info, but no licence from
            // it, even when the cache is edited by hand.
            string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Lorvolin", "ASM970", "XML", "127.0.0.1_" + m_port, "serverinfo.xml");
            XElement info = XElement.Load(cache);
            // Setting the fire-alarm licence in the cache must not turn it on: licences come only
            // from the live server.
            info.Element("License").SetAttributeValue("FireAlarmControl", "1");
            info.Save(cache);
            XMLServerInfo offline = NewInfo(0);
            Assert.True(offline.IsASM970Setup);
            Assert.False(offline.IsFireAlarmControl);

            // Deleting the cached list leaves nothing to read while the server is down.
            m_xs.DeleteStructureList(5, 0, 1);
            Assert.Equal(-1, m_xs.getStructureList(5, 0, 1).ErrorCode);
        }

        [Fact]
        public async Task DatabaseChange_RaisesOnDBupdate_AndDropsCachedStructureLists()
        {
            // Made off the test thread so that no synchronization context is captured and the
            // event is raised on the timer thread.
            XMLServerInfo xs = await Task.Run(() => NewInfo(0));
            Assert.Contains("Entrance", xs.getStructureList(4, 0, xs.UnitID).XmlData);

            // The server file is changed, but the next read still returns the cached Entrance
            // list.
            File.WriteAllText(Path.Combine(m_folder, "1", "structure4.xml"), "<Structure><Camera LogicalID=\"9\" Title=\"New\"/></Structure>");
            Assert.Contains("Entrance", xs.getStructureList(4, 0, 1).XmlData);

            // Both checkers run before the server's DBVersion changes, so the change is seen with both on.
            ManualResetEvent updated = new ManualResetEvent(false);
            xs.onDBupdate += delegate { updated.Set(); };
            xs.DBChecker = true;
            xs.DBCheckerLocal = true;
            string info = Path.Combine(m_folder, "serverinfo.xml");
            // Raising DBVersion from 1 to 2 is the change the checkers watch for. It is made only
            // after both checkers are on.
            File.WriteAllText(info, File.ReadAllText(info).Replace("DBVersion=\"1\"", "DBVersion=\"2\""));
            try
            {
                // The event comes from a timer, so this waits up to 30 seconds. After it fires,
                // the cached lists are gone and the new file is read.
                Assert.True(updated.WaitOne(30000));
                Assert.Contains("New", xs.getStructureList(4, 0, 1).XmlData);
            }
            finally
            {
                // The checkers are switched off even when an assertion fails, so their timers stop
                // before Dispose deletes the folder.
                xs.DBChecker = false;
                xs.DBCheckerLocal = false;
            }
        }
    }
}
