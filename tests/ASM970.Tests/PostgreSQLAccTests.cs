/*
 * Tests ClsPostgreSQLAcc against a PostgreSQL server on loopback whose port comes from PGPORT,
 * defaulting to 5432. The static constructor empties and refills rec_data and alm_data once before
 * any test runs, so every expected row below is fixed. Each query test subscribes to the result
 * event before calling, then checks the return code, the mode and address echoed back, and the
 * rows kept by the window and the camera or unit. The alarm query finishes on another thread, so
 * its test waits for the event.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ASM970.Lib.ClsPostgreSQL;
using Npgsql;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Playback timeline data: recordings and alarms of a camera in a span, read from the unit's server
    /// (the throwaway cluster that .ci/pg starts; PGPORT tells its port).
    /// </summary>
    public class PostgreSQLAccTests
    {
        private const string Ipa = "127.0.0.1";
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
        private static readonly DateTime Day = new DateTime(2026, 3, 10);

        // The caller's window: 00:00 the day before to 23:59:59 the day after.
        private static readonly DateTime From = Day.AddDays(-1);
        /// <summary>
        /// Day is 2026-03-10, so From is 2026-03-09 00:00 and To is 2026-03-11 23:59:59.
        /// </summary>
        private static readonly DateTime To = Day.AddDays(2).AddSeconds(-1);

        static PostgreSQLAccTests()
        {
            // Unit 2 camera 5 (alarm 1) and camera 6 (alarm 2); unit 3 has a camera 5 and an alarm 1 too.
            using (NpgsqlConnection con = new NpgsqlConnection("Host=" + Ipa + ";Port=" + Port + ";Username=postgres;Database=asm970"))
            {
                con.Open();
                // TRUNCATE first, so rows left over from an earlier run cannot change what the
                // queries return.
                new NpgsqlCommand(
                    "TRUNCATE rec_data, alm_data;" +
                    "INSERT INTO rec_data VALUES" +
                    " (2, 5, '2026-03-10 10:00', '2026-03-10 11:00'), (2, 5, '2026-03-08 23:00', '2026-03-09 01:00')," +
                    " (2, 5, '2026-03-05 10:00', '2026-03-05 11:00'), (2, 6, '2026-03-10 10:00', '2026-03-10 12:00')," +
                    " (3, 5, '2026-03-10 10:00', '2026-03-10 13:00');" +
                    "INSERT INTO alm_data VALUES" +
                    " (2, 1, '2026-03-10 10:30'), (2, 1, '2026-03-05 10:30'), (2, 2, '2026-03-10 10:40'), (3, 1, '2026-03-10 10:50');",
                    con).ExecuteNonQuery();
            }
        }

        [Fact]
        public void GetRecordData_ReturnsSpansOfTheAskedCameraInTheWindowThroughTheEvent()
        {
            ClsPostgreSQLAcc acc = new ClsPostgreSQLAcc { PortNo = Port };
            DataTable got = null;
            int gotMode = -1;
            string gotIpa = null;
            // The handler keeps the last call's values; the second query overwrites them.
            acc.onRecordDataReturn += (mode, ipa, dt) => { gotMode = mode; gotIpa = ipa; got = dt; };

            // Without global numbering the ID is unit*100000+camera: unit 3's camera 5 is not asked.
            Assert.Equal(0, acc.GetRecordData(new[] { "'200005'" }, Ipa, From, To, 1, false));
            Assert.Equal(1, gotMode);
            Assert.Equal(Ipa, gotIpa);
            // Unit 2 camera 5 has three spans. The one from 03-08 23:00 to 03-09 01:00 is kept
            // because it overlaps the window's start, and the one on 03-05 is dropped. Rows come
            // back ordered by start time.
            Assert.Equal(new[] { "200005 2026-03-08 23:00", "200005 2026-03-10 10:00" },
                         got.Rows.Cast<DataRow>().Select(r => r["CameraID"] + " " + ((DateTime)r["StartTime"]).ToString("yyyy-MM-dd HH:mm")));

            // With global numbering the ID is the camera's own.
            Assert.Equal(0, acc.GetRecordData(new[] { "'6'" }, Ipa, From, To, 0, true));
            // Only unit 2 has a camera 6, so '6' yields its single span, which ends at 12:00.
            Assert.Equal(new[] { "6 2026-03-10 12:00" },
                         got.Rows.Cast<DataRow>().Select(r => r["CameraID"] + " " + ((DateTime)r["EndTime"]).ToString("yyyy-MM-dd HH:mm")));
        }

        [Fact]
        public void GetAimDataAsync_ReturnsAlarmsOfTheAskedUnitInTheWindowThroughTheEvent()
        {
            ClsPostgreSQLAcc acc = new ClsPostgreSQLAcc { PortNo = Port };
            DataTable got = null;
            int gotMode = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            acc.onAlmDataReturn += (mode, ipa, dt) => { gotMode = mode; got = dt; done.Set(); };

            Assert.Equal(0, acc.GetAimDataAsync(new[] { "'1'" }, 2, Ipa, From, To, 0, false));
            // The event is raised off the test thread, so the test waits here for up to 30 seconds
            // before it reads the result.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, gotMode);
            // Unit 2's alarm 1 on 03-05 falls outside the window, and unit 3's alarm 1 is excluded
            // by the unit argument 2.
            DataRow row = Assert.Single(got.Rows.Cast<DataRow>());
            Assert.Equal(1, row["AlarmID"]);
            Assert.Equal(new DateTime(2026, 3, 10, 10, 30, 0), row["AlarmTime"]);
        }

        [Fact]
        public void ARefusingServer_IsInactive_AndQueriesReturnAnErrorWithoutEvent()
        {
            // Binding to port 0 lets the OS choose a free port, and stopping the listener leaves
            // nothing on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ClsPostgreSQLAcc acc = new ClsPostgreSQLAcc { PortNo = port };
            int events = 0;
            acc.onRecordDataReturn += (mode, ipa, dt) => events++;
            acc.onAlmDataReturn += (mode, ipa, dt) => events++;

            // The caller then takes the backup address, shows msg4148 and drops its request marker.
            Assert.False(acc.IsStatusActive(Ipa));
            Assert.NotEqual(0, acc.GetRecordData(new[] { "'200005'" }, Ipa, From, To, 0, false));
            Assert.NotEqual(0, acc.GetAimDataAsync(new[] { "'1'" }, 2, Ipa, From, To, 0, false));
            Assert.Equal(0, events);
            // The same address on the real port is active, so the failures above come from the
            // port.
            Assert.True(new ClsPostgreSQLAcc { PortNo = Port }.IsStatusActive(Ipa));
        }
    }
}
