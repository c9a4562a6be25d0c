// Stand-in for the monitor window program (ASM970.monitor.exe), the separate process that shows the video
// of one monitor window; there is no video here. The controller starts it at login, beside its own exe, as
//   ASM970.monitor.exe <monitor window number> <own port> <controller's port>
// It serves its ClsServer port, connects to the controller's, sends the start message (FunctionNo 2) that
// the controller's logon waits for, and prints each message it receives (FunctionNo and its fields).
// Typing "logout" or "exit" on its console sends a logout or an exit (FunctionNo 22). When the controller
// ends it (FunctionNo 1, at logout or exit) it answers with its screen division, as a monitor does once it
// has saved its layout, and quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.Stubs.Monitor
{
    /// <summary>
    /// モニタウィンドウの代替（コントローラとの通信だけを行う）
    /// </summary>
    public static class Monitor
    {
        #region メンバ
        /// <summary>モニタウィンドウ番号（1～）</summary>
        private static int s_Number;
        /// <summary>コントローラへの送信</summary>
        private static ClsClient s_Controller;
        /// <summary>画面分割（最後に受けたもの、無ければ1分割・1面目）</summary>
        private static clsMonitorDivNotification s_Division = new clsMonitorDivNotification { MonitorDivID = 1 };
        #endregion

        /// <summary>
        /// 起動: ASM970.monitor.exe &lt;モニタウィンドウ番号&gt; &lt;受信ポート&gt; &lt;コントローラのポート&gt;
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            int controllerPort;
            if (args.Length != 3 || !int.TryParse(args[0], out s_Number) || !int.TryParse(args[1], out port) || !int.TryParse(args[2], out controllerPort))
            {
                Console.Error.WriteLine("usage: ASM970.monitor.exe <monitor window number> <own port> <controller port>");
                return 1;
            }
            ClsServer server = new ClsServer(port);
            server.SendReceiveMessage += new CallEventHandler(server_SendReceiveMessage);
            server.create_server_channel();
            s_Controller = new ClsClient(controllerPort);
            Console.WriteLine("monitor " + s_Number.ToString() + ": port " + port.ToString() + ", controller port " + controllerPort.ToString());

            // 起動通知（コントローラが待ち受けるまで繰り返す）
            while (!Send(2, default(EndReason)))
            {
                Thread.Sleep(500);
            }
            Console.WriteLine("sent the start message; type logout or exit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                switch (line.Trim())
                {
                    case "logout":
                        Console.WriteLine(Send(22, EndReason.NORMAL_LOGOUT) ? "sent logout" : "the controller did not answer");
                        break;
                    case "exit":
                        Console.WriteLine(Send(22, EndReason.NORMAL_END) ? "sent exit" : "the controller did not answer");
                        break;
                    default:
                        Console.WriteLine("type logout or exit");
                        break;
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// コントローラへ送る
        /// </summary>
        /// <param name="functionNo">機能番号</param>
        /// <param name="reason">終了要求の理由（22 のとき）</param>
        /// <returns>送れた</returns>
        private static bool Send(int functionNo, EndReason reason)
        {
            EventObj msg = new EventObj();
            msg.EventNo = 0;
            msg.FunctionNo = functionNo;
            msg.MonitorWindowNumber = s_Number;
            msg.EndFromMonitor = reason;
            msg.MonDivNotice = s_Division;
            return s_Controller.sendmessage(msg);
        }

        /// <summary>
        /// コントローラからのメッセージを表示する。終了（1）には画面分割を返して終わる
        /// </summary>
        private static void server_SendReceiveMessage(EventObj eventMsg)
        {
            Console.WriteLine("FunctionNo " + eventMsg.FunctionNo.ToString() + ": " + Describe(eventMsg));
            if (eventMsg.MonDivNotice != null)
            {
                s_Division = eventMsg.MonDivNotice;
            }
            if (eventMsg.FunctionNo == 1)
            {
                // 返事は別スレッドから（コントローラはこの受信が戻るまで画面のスレッドで待っている）
                new Thread(End).Start();
            }
        }

        /// <summary>
        /// 終了：画面分割を返して終わる
        /// </summary>
        private static void End()
        {
            Console.WriteLine(Send(1, default(EndReason)) ? "saved the layout; quitting" : "the controller did not answer; quitting");
            Environment.Exit(0);
        }

        /// <summary>
        /// 値のあるプロパティを「名前=値」で並べる（クラスは {…}、一覧は件数）
        /// </summary>
        private static string Describe(object value)
        {
            List<string> fields = new List<string>();
            foreach (PropertyInfo property in value.GetType().GetProperties())
            {
                object field = property.GetValue(value, null);
                if (property.Name == "FunctionNo" || field == null || (field.GetType().IsValueType && field.Equals(Activator.CreateInstance(field.GetType()))))
                {
                    continue;
                }
                string shown;
                if (field is string || field.GetType().IsPrimitive || field.GetType().IsEnum || field is DateTime)
                {
                    shown = Convert.ToString(field, CultureInfo.InvariantCulture);
                }
                else if (field is ICollection)
                {
                    shown = "(" + ((ICollection)field).Count.ToString() + ")";
                }
                else if (field is DataTable)
                {
                    shown = "(" + ((DataTable)field).Rows.Count.ToString() + " rows)";
                }
                else
                {
                    shown = "{" + Describe(field) + "}";
                }
                fields.Add(property.Name + "=" + shown);
            }
            return string.Join(" ", fields);
        }
    }
}
