// Stand-in for a fire-alarm receiver, the device that the fire-alarm panel's FireReceiverClient
// connects to (structure8.xml FireAlarmUnit IPA:Port; the sample names 127.0.0.1:5050). It listens on
// 127.0.0.1:<port> and sends every connected client one 14-byte record for each line typed on its
// console:
//   fire <unit> <zone> <address>      a fire (category 254, message ID 1) at that unit, zone and address
//   restore <unit> <zone> <address>   its restore (message ID 0)
// Record: [0]category [1]message ID [2..7]now as BCD (yy MM dd HH mm ss) [8..9]unit [10..11]zone
// [12..13]address, numbers big-endian.
// Start: mono FireReceiver.exe <port>   (the sample's receiver: 5050)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ASM970.Stubs.FireReceiver
{
    /// <summary>
    /// 火災受信機の代替（127.0.0.1 で待ち、入力した行ごとに電文を送る）
    /// </summary>
    public static class FireReceiver
    {
        /// <summary>区分：火災</summary>
        private const byte CATEGORY_FIRE = 254;

        /// <summary>メッセージID：発生</summary>
        private const byte MES_FIRE = 1;

        /// <summary>メッセージID：復旧</summary>
        private const byte MES_RESTORE = 0;

        /// <summary>入力の書式</summary>
        private const string USAGE = "usage: fire|restore <unit> <zone> <address>";

        /// <summary>接続中のクライアント</summary>
        private static readonly List<TcpClient> m_clients = new List<TcpClient>();

        /// <summary>
        /// 起動: FireReceiver.exe &lt;port&gt;（入力が終わるまで送る）
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FireReceiver.exe <port>");
                return 1;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    Console.WriteLine("FireReceiver: " + client.Client.RemoteEndPoint.ToString() + " connected");
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("FireReceiver: listening on port " + args[0] + "; " + USAGE);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                ushort unit, zone, addr;
                if (words.Length != 4 || (words[0] != "fire" && words[0] != "restore")
                    || !ushort.TryParse(words[1], out unit) || !ushort.TryParse(words[2], out zone) || !ushort.TryParse(words[3], out addr))
                {
                    Console.WriteLine(USAGE);
                    continue;
                }
                DateTime now = DateTime.Now;
                byte[] record =
                {
                    CATEGORY_FIRE, (words[0] == "fire") ? MES_FIRE : MES_RESTORE,
                    Bcd(now.Year % 100), Bcd(now.Month), Bcd(now.Day), Bcd(now.Hour), Bcd(now.Minute), Bcd(now.Second),
                    (byte)(unit >> 8), (byte)unit, (byte)(zone >> 8), (byte)zone, (byte)(addr >> 8), (byte)addr,
                };
                Console.WriteLine("FireReceiver: sent to " + Send(record).ToString() + " client(s)");
            }
            return 0;
        }

        /// <summary>
        /// 2桁の数をBCDにする
        /// </summary>
        private static byte Bcd(int value)
        {
            return (byte)(((value / 10) << 4) | (value % 10));
        }

        /// <summary>
        /// 接続中の全クライアントへ送る（切れたクライアントは外す）
        /// </summary>
        /// <returns>送れたクライアントの数</returns>
        private static int Send(byte[] record)
        {
            lock (m_clients)
            {
                foreach (TcpClient client in m_clients.ToArray())
                {
                    try
                    {
                        client.GetStream().Write(record, 0, record.Length);
                    }
                    catch (IOException)
                    {
                        client.Close();
                        m_clients.Remove(client);
                    }
                }
                return m_clients.Count;
            }
        }
    }
}
