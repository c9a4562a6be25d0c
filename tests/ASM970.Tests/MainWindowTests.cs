/*
 * Tests the fire-alarm sender that the main window runs on its own thread. The sender is handed a
 * queue and SyncEvents, takes each item enqueued and signalled through NewItemEvent, and sends it
 * as one fixed-length record. The main address has no listener, so the record can only arrive at
 * the backup listener, where the test reads it and parses it back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ASM970.Lib.FireAlarmPaser;
using ASM970.control.GUI.MainWindow;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// The main window's own helpers that run without WPF.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void FireAlarmSender_SendsTheQueuedRecordToTheBackupWhenTheMainRefuses()
        {
            TcpListener backup = new TcpListener(IPAddress.Loopback, 0);
            backup.Start();
            try
            {
                Queue<FireLorvolinAlarmItem> queue = new Queue<FireLorvolinAlarmItem>();
                SyncEvents events = new SyncEvents();
                // The sender loop runs on a background thread, so it does not keep the test
                // process alive after the test ends.
                Thread sender = new Thread(new MelbetecAlmSender(queue, events).ThreadRun) { IsBackground = true };
                sender.Start();

                FireLorvolinAlarmItem item = new FireLorvolinAlarmItem
                {
                    bCategory = 254, bMesID = 1,
                    b_year = 0x24, b_month = 0x05, b_day = 0x01, b_hour = 0x10, b_min = 0x20, b_sec = 0x30,
                    FireUnitID = 3, Zone = 12, Addr = 300,
                    mpuPort = ((IPEndPoint)backup.LocalEndpoint).Port,
                    // Nothing listens on this loopback address, so the main refuses.
                    mpuMainIPA = "127.0.0.2", mpuBackIPA = "127.0.0.1",
                };
                // The item is enqueued and NewItemEvent is set inside the queue's SyncRoot lock,
                // the same queue and events the sender was given.
                lock (((ICollection)queue).SyncRoot)
                {
                    queue.Enqueue(item);
                    events.NewItemEvent.Set();
                }

                Task<TcpClient> accept = backup.AcceptTcpClientAsync();
                Assert.True(accept.Wait(10000));
                using (TcpClient client = accept.Result)
                {
                    // The timeout makes a short or missing record fail the test instead of
                    // hanging.
                    client.ReceiveTimeout = 10000;
                    byte[] record = new byte[FireLorvolinAlarmItem.RECORD_LENGTH];
                    int read = 0;
                    int n;
                    // Read can return fewer bytes than asked for, so the loop runs until the whole
                    // record has arrived or the connection closes.
                    while (read < record.Length && (n = client.GetStream().Read(record, read, record.Length - read)) > 0)
                    {
                        read += n;
                    }
                    FireLorvolinAlarmItem got = FireLorvolinAlarmItem.Parse(record);
                    // Parsing the received bytes must give back the unit, zone and address that
                    // were queued.
                    Assert.Equal(new[] { 3, 12, 300 }, new[] { got.FireUnitID, got.Zone, got.Addr });
                }
            }
            finally
            {
                backup.Stop();
            }
        }
    }
}
