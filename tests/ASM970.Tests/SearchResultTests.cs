/*
 * Tests two pieces of the search-result lists: ResultFormat turns raw CSV result text into display
 * cells in the chosen day, time and culture formats, and ResultDownload fetches each result's
 * recording into a folder. Each test builds a fresh temp folder and ResultDownload, fills the
 * shared static Recorders map (plus, optionally, camera tables or recorder history), calls Start
 * and waits on m_done. The two event handlers capture status changes and messages in order. The
 * tests then check the final message, the OK/NG counts it reports, and the files written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using ASM970.control.GUI.SRPanel;
using ASM970.Lib.RemoteTransObject;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// The search result lists' data: result lines shown in the chosen date format, and the
    /// download of result recordings (against the stand-in recorder on the loopback address).
    /// </summary>
    public class SearchResultTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path keeps every test instance's downloads apart,
        /// because xUnit builds a new class instance for each test.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "srdownload-" + Guid.NewGuid().ToString("N"));
        private readonly List<object> m_status = new List<object>();
        private readonly List<string> m_messages = new List<string>();
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);
        private readonly ResultDownload m_download = new ResultDownload();

        public SearchResultTests()
        {
            Directory.CreateDirectory(m_folder);
            // Collects each status in arrival order; the download tests expect exactly true then
            // false.
            m_download.onChangeDownloadStatus += (s, e) => m_status.Add(s);
            // The closing message follows the status change to false.
            m_download.onFtpMassegeNotify += (s, e) => { m_messages.Add((string)s); if (!(bool)m_status.Last()) m_done.Set(); };
        }

        public void Dispose()
        {
            // Unload runs before the recursive delete, which removes the folder together with
            // whatever the download wrote.
            m_download.Unload();
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ResultLines_AreShownInTheChosenDayAndTimeFormat()
        {
            // Splitting with 3 fields drops the empty line and the one-field "broken line", which
            // is why rows.Single() finds exactly one row.
            List<string[]> rows = ResultFormat.Split("1000001,2024/03/05 14:07:09,2024/03/05 15:00:00\r\n\r\nbroken line\r\n", 3);
            // With 6 fields the line has seven comma pieces, and the last field keeps its comma,
            // so the whole alarm name stays in column 5.
            List<string[]> alarms = ResultFormat.Split("2024/03/05 14:07:09,1,7,1,0,Gate, north\n", 6);
            ResultFormat format = new ResultFormat();
            format.SetCulture(0);
            format.DayFormat = 2;
            format.TimeFormat = 1;

            // Cells formats only columns 1 and 2 and passes column 0 through. With these settings
            // the result is month/day/two-digit year on a 12-hour clock with AM/PM, so 14:07:09
            // shows as 02:07:09 PM.
            Assert.Equal(new[] { "1000001", "03/05/24 02:07:09 PM", "03/05/24 03:00:00 PM" }, format.Cells(rows.Single(), 1, 2));
            Assert.Equal("Gate, north", alarms.Single()[5]);

            format.DayFormat = 1;
            format.TimeFormat = 0;
            // DayFormat 1 puts the day first with a month abbreviation, and TimeFormat 0 keeps the
            // 24-hour clock.
            Assert.Equal("05/Mar/24 14:07:09", format.Cells(rows[0], 1)[1]);
            // Chinese shows the month as a number
            format.SetCulture(1);
            Assert.Equal("05/03/24 14:07:09", format.Cells(rows[0], 1)[1]);
        }

        [Fact]
        public void Download_SplitsTheRecordingIntoDivTimeFiles_AndReportsTheEnd()
        {
            // Recorders is static and shared across tests, so every test uses its own camera IDs
            // to keep entries from colliding.
            ResultDownload.Recorders["1000001"] = new clsRecorder { IPAddr = "127.0.0.1", PortNo = 8101, ChNo = 1, DeviceType = 1 };
            // With DivTime 1 the 150 seconds from 14:00:00 to 14:02:30 are cut at minute
            // boundaries into 60, 60 and 30 seconds, which gives the three files checked below.
            m_download.DivTime = 1;

            m_download.Start(new[] { new[] { "1000001", "2024/03/05 14:00:00", "2024/03/05 14:02:30" } }, m_folder);

            Assert.True(m_done.WaitOne(10000));
            Assert.Equal(new object[] { true, false }, m_status);
            Assert.Equal("Download finished (OK: 3, NG: 0).", m_messages.Last());
            string[] files = Directory.GetFiles(m_folder).OrderBy(f => f).ToArray();
            // Each file is named after the camera ID and its piece's start time in yyyyMMddHHmmss
            // form.
            Assert.Equal(new[] { "1000001_20240305140000.n3r", "1000001_20240305140100.n3r", "1000001_20240305140200.n3r" }, files.Select(Path.GetFileName));
            // one 1024-byte frame per recorded second
            Assert.Equal(new long[] { 60 * 1024, 60 * 1024, 30 * 1024 }, files.Select(f => new FileInfo(f).Length));
        }

        [Fact]
        public void Download_CountsUnknownCamerasAndUnreachableRecordersAsFailed()
        {
            // This recorder's address gets no answer, and 1009999 has no Recorders entry. Both
            // count as NG and neither leaves a file behind.
            ResultDownload.Recorders["1000002"] = new clsRecorder { IPAddr = "192.0.2.1", PortNo = 8101, ChNo = 2, DeviceType = 1 };

            m_download.Start(new[]
            {
                new[] { "1000002", "2024/03/05 14:00:00", "2024/03/05 14:00:10" },
                new[] { "1009999", "2024/03/05 14:00:00", "2024/03/05 14:00:10" },
            }, m_folder);

            Assert.True(m_done.WaitOne(10000));
            Assert.Equal("Download finished (OK: 0, NG: 2).", m_messages.Last());
            Assert.Empty(Directory.GetFiles(m_folder));
        }

        [Fact]
        public void Download_TakesEachCameraThroughTheDriverOfItsCameraTable()
        {
            // As in the sample structure, every recorder has the same type: only the camera tables
            // tell the ASR500 and VI-SVR cameras from the others, and the FTP files follow the Model.
            ResultDownload.Recorders["1000011"] = new clsRecorder { IPAddr = "127.0.0.1", PortNo = 8101, ChNo = 1, DeviceType = 4, Model = "NX400" };
            ResultDownload.Recorders["1000012"] = new clsRecorder { IPAddr = "127.0.0.2", PortNo = 8102, ChNo = 1, DeviceType = 4, Model = "ASR500" };
            ResultDownload.Recorders["1000013"] = new clsRecorder { IPAddr = "127.0.0.3", PortNo = 8103, ChNo = 1, DeviceType = 4, Model = "VideoInsight" };
            ResultDownload.Recorders["1000014"] = new clsRecorder { IPAddr = "127.0.0.1", PortNo = 8101, ChNo = 2, DeviceType = 4, Model = "HD300" };
            // Each table maps a channel and IPA to a camera ID. Recorders whose IPAddr and ChNo
            // match a row go through that table's driver; the others go through FTP.
            m_download.ASR500CamID = CameraTable("ASR500CamID", "127.0.0.2", "1001");
            m_download.VISVRCamID = CameraTable("VISVRCamID", "127.0.0.3", "2001");

            m_download.Start(new[] { "1000011", "1000012", "1000013", "1000014" }.Select(id => new[] { id, "2024/03/05 14:00:00", "2024/03/05 14:00:10" }), m_folder);

            Assert.True(m_done.WaitOne(10000));
            Assert.Equal("Download finished (OK: 4, NG: 0).", m_messages.Last());
            // The stand-in recorder writes the camera as each driver names it: the FTP channel,
            // the ASR500 index (camera ID - 1), the VI-SVR camera ID.
            Assert.Equal(new[] { "1000011_20240305140000.n3r CH1", "1000012_20240305140000.avi CH1000", "1000013_20240305140000.avi CAM2001", "1000014_20240305140000.h3r CH2" },
                Directory.GetFiles(m_folder).OrderBy(f => f).Select(f => Path.GetFileName(f) + " " + File.ReadLines(f).First().Substring(20).TrimEnd()));
        }

        /// <summary>
        /// Builds a one-row camera table: channel 1 on the given IPA, with the camera ID under the
        /// given column name.
        /// </summary>
        private static DataTable CameraTable(string column, string ipa, string camID)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Chnl", typeof(int));
            table.Columns.Add("IPA", typeof(string));
            table.Columns.Add(column, typeof(string));
            table.Rows.Add(1, ipa, camID);
            return table;
        }

        [Fact]
        public void Download_UsesTheBackupRecorderThatWasRecordingAtThatTime()
        {
            ResultDownload.Recorders["1000004"] = new clsRecorder { IPAddr = "192.0.2.1", PortNo = 8101, ChNo = 1, DeviceType = 1 };
            DataTable history = new DataTable();
            foreach (string column in new[] { "MainIPA", "MainUsername", "MainPassword", "BackupIPA", "BackupUsername", "BackupPassword" })
            {
                history.Columns.Add(column, typeof(string));
            }
            foreach (string column in new[] { "RecType", "MainPort", "BackupPort" })
            {
                history.Columns.Add(column, typeof(short));
            }
            history.Columns.Add("StartTime", typeof(long));
            history.Columns.Add("EndTime", typeof(long));
            DateTime start = new DateTime(2024, 3, 5, 14, 0, 0);
            // History times are stored as yyyyMMddHHmmss numbers in UTC, so the local start time
            // is converted first.
            long utc = long.Parse(start.ToUniversalTime().ToString("yyyyMMddHHmmss"));
            // The main IPA matches the unreachable recorder, and the row's numeric window brackets
            // the start. The download can only succeed by switching to the backup IPA and
            // BackupPort.
            history.Rows.Add("192.0.2.1", "admin", "1", "127.0.0.1", "admin", "2", 1, 8101, 8301, utc - 100, utc + 100);
            m_download.RecorderHistory = history;

            m_download.Start(new[] { new[] { "1000004", "2024/03/05 14:00:00", "2024/03/05 14:00:10" } }, m_folder);

            Assert.True(m_done.WaitOne(10000));
            Assert.Equal("Download finished (OK: 1, NG: 0).", m_messages.Last());
        }

        [Fact]
        public void Download_Cancel_StopsBeforeTheRemainingFiles()
        {
            ResultDownload.Recorders["1000005"] = new clsRecorder { IPAddr = "127.0.0.1", PortNo = 8101, ChNo = 1, Model = "HD300" };
            // Four hours cut into 5-minute pieces makes 48 files, so a count below 48 shows Cancel
            // stopped the run early.
            m_download.DivTime = 5;

            m_download.Start(new[] { new[] { "1000005", "2024/03/05 10:00:00", "2024/03/05 14:00:00" } }, m_folder);
            // Cancel is called right after Start returns, while the download is still running.
            m_download.Cancel();

            Assert.True(m_done.WaitOne(10000));
            Assert.Equal("Download canceled.", m_messages.Last());
            Assert.False(m_download.IsDownloading);
            Assert.True(Directory.GetFiles(m_folder, "*.h3r").Length < 48);
            // The file that was cut off is deleted, not kept half-written.
            Assert.All(Directory.GetFiles(m_folder), f => Assert.Equal(5 * 60 * 1024, new FileInfo(f).Length));
        }
    }
}
