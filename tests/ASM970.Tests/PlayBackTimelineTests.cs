/*
 * Tests the timeline of the playback panel and two helpers of the right panel without WPF.
 * PlayBackTimeline accepts a query result only while a matching request (host, kind) is pending;
 * kind 0 carries recordings and kind 1 carries alarms. GetBars and GetAlarms then read that data
 * for one timeline row within a time window. Also covered are BackupPeriods, which picks history
 * rows out of a DataTable, and DownloadItem.Split, which divides a download range into files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.RPanel;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// The non-WPF logic of the playback panel's timeline and of the right panel (alarm time text,
    /// download files).
    /// </summary>
    public class PlayBackTimelineTests
    {
        private static readonly DateTime Day = new DateTime(2024, 5, 10);

        private static DataTable Records(params object[][] rows)
        {
            // The table has the column names and types the timeline reads from recording results.
            DataTable dt = new DataTable("RecordData");
            dt.Columns.Add("CameraID", typeof(int));
            dt.Columns.Add("StartTime", typeof(DateTime));
            dt.Columns.Add("EndTime", typeof(DateTime));
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        private static DataTable Alarms(params object[][] rows)
        {
            // The table has the column names and types the timeline reads from alarm results.
            DataTable dt = new DataTable("AlarmData");
            dt.Columns.Add("AlarmID", typeof(int));
            dt.Columns.Add("AlarmTime", typeof(DateTime));
            foreach (object[] row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        [Fact]
        public void RecordingSpans_BecomeBarsOfTheDay_MergedWhereTheyOverlapOrTouch()
        {
            PlayBackTimeline tl = new PlayBackTimeline();
            tl.AddRequest("10.0.0.1", 0);
            // For camera 100005, clipping to the day gives [0,1], [0.5,2], [2,2.5], [3,4] and
            // [23,24] in hours. Overlapping or touching spans merge into [0,2.5], which leaves
            // three bars. Camera 100006 has its own row.
            tl.TakeResult("10.0.0.1", 0, Records(
                new object[] { 100005, Day.AddHours(-2), Day.AddHours(1) },
                new object[] { 100005, Day.AddHours(3), Day.AddHours(4) },
                new object[] { 100005, Day.AddHours(0.5), Day.AddHours(2) },
                new object[] { 100005, Day.AddHours(2), Day.AddHours(2.5) },
                new object[] { 100005, Day.AddHours(23), Day.AddHours(26) },
                new object[] { 100006, Day.AddHours(5), Day.AddHours(6) }));

            List<PlayBackTimeline.Span> bars = tl.GetBars(100005, Day, Day.AddDays(1));

            Assert.Equal(new[] { Day, Day.AddHours(3), Day.AddHours(23) }, bars.Select(b => b.Start));
            Assert.Equal(new[] { Day.AddHours(2.5), Day.AddHours(4), Day.AddDays(1) }, bars.Select(b => b.End));
            // A camera with no recordings returns an empty list, not null.
            Assert.Empty(tl.GetBars(100007, Day, Day.AddDays(1)));
        }

        [Fact]
        public void Alarms_AreDrawnOnTheRowOfTheirSourceCamera_ByUnitOrGlobalNumber()
        {
            // Alarm 3 comes from camera 5 and alarm 4 from camera 6. With unit numbering the rows are
            // keyed unit*100000+camera, while the alarm structure names the camera within its unit.
            PlayBackTimeline tl = new PlayBackTimeline();
            tl.SetAlm2Cam(new Dictionary<int, int> { { 3, 5 }, { 4, 6 } });
            tl.AddRequest("10.0.0.1", 1);
            tl.TakeResult("10.0.0.1", 1, Alarms(
                new object[] { 3, Day.AddHours(1) },
                new object[] { 4, Day.AddHours(2) },
                new object[] { 3, Day.AddDays(-1) },
                new object[] { 9, Day.AddHours(3) }));

            Assert.Equal(new[] { Day.AddHours(1) }, tl.GetAlarms(200005, Day, Day.AddDays(1)));
            Assert.Equal(new[] { Day.AddHours(2) }, tl.GetAlarms(200006, Day, Day.AddDays(1)));

            // With global numbering the row key is just the camera number, so the unit-numbered
            // key no longer matches.
            tl.IsGlobal = true;
            Assert.Empty(tl.GetAlarms(200005, Day, Day.AddDays(1)));
            Assert.Equal(new[] { Day.AddHours(1) }, tl.GetAlarms(5, Day, Day.AddDays(1)));
        }

        [Fact]
        public void Results_AreTakenOnlyWhileTheirRequestIsPending()
        {
            PlayBackTimeline tl = new PlayBackTimeline();
            DataTable rec = Records(new object[] { 1, Day.AddHours(1), Day.AddHours(2) });

            // No request is pending yet, so the result is refused.
            Assert.False(tl.TakeResult("10.0.0.1", 0, rec));

            tl.AddRequest("10.0.0.1", 0);
            tl.AddRequest("10.0.0.1", 1);
            tl.AddRequest("10.0.0.2", 0);
            // Deleting a request makes a later answer to it count as unrequested.
            tl.DelRequest("10.0.0.2", 0);
            Assert.True(tl.TakeResult("10.0.0.1", 0, rec));
            // Taking a result uses up its request, so a second answer to it is refused.
            Assert.False(tl.TakeResult("10.0.0.1", 0, rec));
            Assert.False(tl.TakeResult("10.0.0.2", 0, rec));
            Assert.Single(tl.GetBars(1, Day, Day.AddDays(1)));
            // The alarm request for the first host is still pending, so the timeline keeps
            // loading.
            Assert.True(tl.IsLoading);

            // A failed alarm query (null table) ends the request without data.
            Assert.True(tl.TakeResult("10.0.0.1", 1, null));
            Assert.False(tl.IsLoading);

            // A reload drops the old data, and a late answer to the old request is not taken.
            tl.AddRequest("10.0.0.1", 1);
            // Clearing the requests drops both the loaded bars and the pending requests.
            tl.ClearRequests();
            Assert.Empty(tl.GetBars(1, Day, Day.AddDays(1)));
            Assert.False(tl.TakeResult("10.0.0.1", 1, Alarms(new object[] { 3, Day })));
        }

        [Fact]
        public void BackupPeriods_AreTheHistoryRowsWhereTheBackupRecordedForTheMainRecorder()
        {
            DataTable history = new DataTable();
            foreach (string col in new[] { "RecType", "StartTime", "EndTime", "MainIPA", "BackupIPA" })
            {
                history.Columns.Add(col, col == "RecType" ? typeof(short) : typeof(string));
            }
            // Only this row qualifies: RecType 1, main matching, with both times filled in. The
            // others have RecType 0, another main recorder, or empty times.
            history.Rows.Add((short)1, "20240510010000", "20240510020000", "10.0.0.5", "10.0.0.6");
            history.Rows.Add((short)0, "20240510030000", "20240510040000", "10.0.0.5", "10.0.0.6");
            history.Rows.Add((short)1, "20240510050000", "20240510060000", "10.0.0.7", "10.0.0.6");
            history.Rows.Add((short)1, "", "", "10.0.0.5", "10.0.0.6");

            List<KeyValuePair<PlayBackTimeline.Span, DataRow>> periods = PlayBackTimeline.BackupPeriods(history, "10.0.0.5");

            KeyValuePair<PlayBackTimeline.Span, DataRow> p = Assert.Single(periods);
            // The times are read as UTC in yyyyMMddHHmmss form and converted to local time.
            Assert.Equal(new DateTime(2024, 5, 10, 1, 0, 0, DateTimeKind.Utc).ToLocalTime(), p.Key.Start);
            Assert.Equal(new DateTime(2024, 5, 10, 2, 0, 0, DateTimeKind.Utc).ToLocalTime(), p.Key.End);
            Assert.Equal("10.0.0.6", p.Value["BackupIPA"]);
            // A null history table gives an empty list rather than throwing.
            Assert.Empty(PlayBackTimeline.BackupPeriods(null, "10.0.0.5"));
        }

        [Fact]
        public void Download_IsSplitIntoFilesOfTheSetMinutes_TheLastTakingTheRest()
        {
            DateTime t = Day.AddHours(10);

            // 12 minutes cut into 5-minute files gives 0–5, 5–10 and 10–12, so the last file keeps
            // the 2 minutes left over.
            List<KeyValuePair<DateTime, DateTime>> parts = DownloadItem.Split(t, t.AddMinutes(12), 5);
            Assert.Equal(new[] { t, t.AddMinutes(5), t.AddMinutes(10) }, parts.Select(p => p.Key));
            Assert.Equal(new[] { t.AddMinutes(5), t.AddMinutes(10), t.AddMinutes(12) }, parts.Select(p => p.Value));

            // A range that is an exact multiple gives two files, with no empty third one.
            Assert.Equal(2, DownloadItem.Split(t, t.AddMinutes(10), 5).Count);
            // A range shorter than one file gives a single file.
            Assert.Single(DownloadItem.Split(t, t.AddMinutes(3), 5));
        }
    }
}
