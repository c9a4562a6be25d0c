/*
 * Tests the link to the monitor windows, where ClsClient sends an EventObj to the port of a
 * ClsServer and the server raises SendReceiveMessage with what it got. create_server_channel must
 * run before any send, and Delete_server releases the port so that a new server can open it again.
 * SendAndReceive subscribes for one message, sends it, and returns what was received, or null
 * after 5 seconds.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ASM970.Lib.RemoteTransObject;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Link to the monitor windows: ClsClient sends EventObj to ClsServer over .NET Remoting.
    /// </summary>
    public class RemoteTransObjectTests
    {
        /// <summary>A local port that nothing listens on right now.</summary>
        private static int FreePort()
        {
            // The system picks the port, and the listener is stopped at once so the server can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Sends one message and returns what the server's handler got (null on time-out).</summary>
        private static EventObj SendAndReceive(ClsServer server, int port, EventObj msg)
        {
            EventObj received = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler runs on the server's side, so it stores the message and then signals
                // the waiting test.
                CallEventHandler handler = e => { received = e; done.Set(); };
                server.SendReceiveMessage += handler;
                // sendmessage returns true once the message has been handed to the server.
                Assert.True(new ClsClient(port).sendmessage(msg));
                // The result of Wait is not checked; a time-out leaves received null, which the
                // caller asserts against.
                done.Wait(5000);
                // Unsubscribing lets the same server take later messages without earlier handlers
                // firing.
                server.SendReceiveMessage -= handler;
            }
            return received;
        }

        [Fact]
        public void sendmessage_DeliversFunctionNoAndPayloadToServerHandler()
        {
            int port = FreePort();
            ClsServer server = new ClsServer(port);
            server.create_server_channel();
            try
            {
                // The payload includes a nested object and a DataTable, so the round trip covers
                // more than plain fields.
                EventObj msg = new EventObj { EventNo = 0, FunctionNo = 0, MonitorWindowNumber = 2 };
                msg.StartNotice = new clsStartNotification { UserID = 7, PortNo = 80, ASC970ServerIPAddress = "127.0.0.1" };
                msg.ASR500CamID = new DataTable("ASR500");
                msg.ASR500CamID.Columns.Add("CameraID", typeof(int));
                msg.ASR500CamID.Rows.Add(12);

                EventObj got = SendAndReceive(server, port, msg);

                Assert.NotNull(got);
                // The handler gets a different object than the one sent, so the message really
                // crossed the channel.
                Assert.NotSame(msg, got);
                Assert.Equal(0, got.FunctionNo);
                Assert.Equal(2, got.MonitorWindowNumber);
                Assert.Equal(7, got.StartNotice.UserID);
                Assert.Equal(80, got.StartNotice.PortNo);
                Assert.Equal("127.0.0.1", got.StartNotice.ASC970ServerIPAddress);
                Assert.Equal(12, got.ASR500CamID.Rows[0]["CameraID"]);
            }
            finally
            {
                // Deleting the server in finally frees the port even if an assertion fails.
                server.Delete_server();
            }
        }

        [Fact]
        public void Delete_server_StopsListening_AndServerCanBeCreatedAgainOnSamePort()
        {
            // Logout deletes the server; the next login creates it again on the same port.
            int port = FreePort();
            ClsServer first = new ClsServer(port);
            first.create_server_channel();
            first.Delete_server();

            // Once the server is deleted, sending fails and returns false.
            Assert.False(new ClsClient(port).sendmessage(new EventObj { FunctionNo = 1 }));

            ClsServer second = new ClsServer(port);
            // Opening the same port again shows that Delete_server released both the channel and
            // the port.
            second.create_server_channel();
            try
            {
                EventObj got = SendAndReceive(second, port, new EventObj { FunctionNo = 22, EndFromMonitor = EndReason.NORMAL_END });

                Assert.NotNull(got);
                Assert.Equal(22, got.FunctionNo);
                // The enum field must also arrive unchanged.
                Assert.Equal(EndReason.NORMAL_END, got.EndFromMonitor);
            }
            finally
            {
                second.Delete_server();
            }
        }
    }
}
