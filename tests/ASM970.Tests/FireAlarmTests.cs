/*
 * Tests ClsFireLog, which searches fire logs over FTP and moves to a backup server when the main
 * fails. Also tests FireReceiverClient, which connects to a receiver over TCP and raises events
 * for the current alarm list, the connection state and connect errors. The search test reuses the
 * FTP server, FreePort and Run from AlarmAndLogTests. The receiver tests play the receiver side
 * with a TcpListener and collect events in blocking collections. Each event is read through Take,
 * so every assertion waits for the event it checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using ASM970.control.GUI.FRPanel;
using ASM970.control.GUI.MainWindow;
using ASM970.Lib.FireAlarmPaser;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// The fire-alarm log search and the fire-alarm receiver connection.
    /// </summary>
    public class FireAlarmTests
    {
        [Fact]
        public void FireLogSearch_EndsWithTheMatchingLogsAndTheirCount_FromTheBackupWhenTheMainIsDown()
        {
            using (AlarmAndLogTests.FakeFtpServer ftp = new AlarmAndLogTests.FakeFtpServer())
            {
                // Only the 10:00:00 and 10:10:00 lines match. The others are out of the time
                // range, have zone 7, or are Trouble rather than Fire.
                ftp.Put("FireLog/FireLog_20240501.log",
                        "2024/05/01 09:59:59,1,12,3,Fire\n2024/05/01 10:00:00,1,12,3,Fire\n2024/05/01 10:10:00,1,12,4,Fire\n" +
                        "2024/05/01 10:20:00,1,7,3,Fire\n2024/05/01 10:30:00,1,12,3,Trouble\n2024/05/01 11:00:01,1,12,3,Fire\n");
                ClsFireLog fireLog = new ClsFireLog();
                // The main address has no listener, so the logs must come from the backup.
                fireLog.AddToMpuList(2, "127.0.0.1:" + AlarmAndLogTests.FreePort(), ftp.Address);
                fireLog.StartDttm = new DateTime(2024, 5, 1, 10, 0, 0);
                fireLog.EndDttm = new DateTime(2024, 5, 1, 11, 0, 0);
                // The zone "012", with its leading zero, matches zone 12 in the file. An empty
                // address matches any address, so both addresses 3 and 4 are found.
                fireLog.zone = "012";
                fireLog.addr = "";
                fireLog.sKind = 1;

                FRSEndEventArg end = AlarmAndLogTests.Run<FRSEndEventArg>(done =>
                {
                    fireLog.FRSEndEvent += (s, e) => done(e);
                    Assert.Equal(0, fireLog.StartSearch());
                });

                // Count is the number of matches, and LogKind repeats the sKind that was searched.
                Assert.Equal(new[] { 2, 1 }, new[] { end.Count, end.LogKind });
                // Result is XML, with one Log element per match carrying Time and Addr attributes.
                Assert.Equal(new[] { "2024/05/01 10:00:00,3", "2024/05/01 10:10:00,4" },
                             XElement.Parse(end.Result).Elements("Log").Select(l => (string)l.Attribute("Time") + "," + (string)l.Attribute("Addr")));
            }
        }

        [Fact]
        public void ReceiverClient_ListsEachReceivedAlarm_DropsRestoredOnes_AndReportsTheConnection()
        {
            TcpListener receiver = new TcpListener(IPAddress.Loopback, 0);
            receiver.Start();
            // The client is created for unit 3 and points at the listener's port.
            FireReceiverClient client = new FireReceiverClient(3, "127.0.0.1", ((IPEndPoint)receiver.LocalEndpoint).Port);
            BlockingCollection<FireAlarmListEventArgs> lists = new BlockingCollection<FireAlarmListEventArgs>();
            BlockingCollection<bool> states = new BlockingCollection<bool>();
            client.FireAlarmListChanged += (s, e) => lists.Add(e);
            client.ConnectStateChanged += (s, e) => states.Add(e.Connected);
            client.Start();
            try
            {
                System.Threading.Tasks.Task<TcpClient> accept = receiver.AcceptTcpClientAsync();
                Assert.True(accept.Wait(10000), "not connected");
                using (TcpClient panel = accept.Result)
                {
                    // Once the connection is accepted, the client must first report that it is
                    // connected.
                    Assert.True(Take(states));
                    NetworkStream stream = panel.GetStream();
                    byte[] notBcd = Record(12, 5, 1);
                    // Byte 5 is set to 0x2A, whose low nibble is not a decimal digit. The next
                    // list event holds only valid records, which shows that this record is
                    // dropped.
                    notBcd[5] = 0x2A;
                    byte[] second = Record(7, 1, 1);
                    stream.Write(Record(12, 5, 1), 0, FireLorvolinAlarmItem.RECORD_LENGTH);
                    FireAlarmListEventArgs first = Take(lists);
                    stream.Write(notBcd, 0, FireLorvolinAlarmItem.RECORD_LENGTH);
                    // The second record is sent in two writes, 5 bytes and then the remaining 9,
                    // so the client must join a record that arrives in parts.
                    stream.Write(second, 0, 5);
                    stream.Flush();
                    stream.Write(second, 5, 9);
                    // Zone 12 address 5 is already listed, so it shows fAdded false; zone 7
                    // address 1 is new, so it shows true.
                    FireAlarmListEventArgs both = Take(lists);
                    // Message 0 restores zone 12 address 5, so the next list holds only zone 7
                    // address 1.
                    stream.Write(Record(12, 5, 0), 0, FireLorvolinAlarmItem.RECORD_LENGTH);
                    FireAlarmListEventArgs restored = Take(lists);

                    Assert.Equal(new object[] { 3, "127.0.0.1" }, new object[] { first.FAUnitID, first.IPA });
                    FireAlarmListItem fire = first.FireAlarmList.Single();
                    // The timestamp comes from the BCD date bytes, so the hour byte 0x10 is read
                    // as 10 o'clock.
                    Assert.Equal(new object[] { new DateTime(2024, 5, 1, 10, 0, 0), 12, 5, "Fire", true },
                                 new object[] { fire.TimeStamp, fire.Zone, fire.Addr, fire.State, fire.fAdded });
                    Assert.Equal(new[] { "12/5/False", "7/1/True" }, both.FireAlarmList.Select(a => a.Zone + "/" + a.Addr + "/" + a.fAdded));
                    Assert.Equal(new[] { "7/1/False" }, restored.FireAlarmList.Select(a => a.Zone + "/" + a.Addr + "/" + a.fAdded));
                }
                // Disposing the panel connection closes it, and the client must then report that
                // it is disconnected.
                Assert.False(Take(states));
            }
            finally
            {
                client.Stop();
                receiver.Stop();
            }
        }

        [Fact]
        public void ReceiverClient_UnreachableReceiver_ReportsTheConnectError()
        {
            FireReceiverClient client = new FireReceiverClient(4, "127.0.0.1", AlarmAndLogTests.FreePort());
            BlockingCollection<FRSErrorEventArg> errors = new BlockingCollection<FRSErrorEventArg>();
            client.ConnectError += (s, e) => errors.Add(e);
            client.Start();
            try
            {
                // Nothing listens on the port, so the connect attempt fails and raises
                // ConnectError with ERR_CONNECT.
                Assert.Equal(FireReceiverClient.ERR_CONNECT, Take(errors).errType);
            }
            finally
            {
                client.Stop();
            }
        }

        /// <summary>A fire record of the receiver at 2024/05/01 10:00:00 (message 1: raised, 0: restored).</summary>
        private static byte[] Record(int zone, int addr, byte mesID)
        {
            // Minutes and seconds are left at zero, so the timestamp falls exactly on the hour.
            return new FireLorvolinAlarmItem
            {
                bCategory = 254, bMesID = mesID, b_year = 0x24, b_month = 0x05, b_day = 0x01, b_hour = 0x10,
                FireUnitID = 3, Zone = zone, Addr = addr,
            }.ToRecord();
        }

        /// <summary>Waits (at most 10 s) for the next event.</summary>
        private static T Take<T>(BlockingCollection<T> events)
        {
            T item;
            // TryTake waits up to 10 seconds and fails the test if no event comes.
            Assert.True(events.TryTake(out item, 10000), "no event");
            return item;
        }
    }
}
