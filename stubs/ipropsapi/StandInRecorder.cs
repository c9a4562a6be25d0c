// Stand-in: the recorders behind the recorder SDKs (ipropsapi, EvApi, VIApi). There is no recorder here,
// so the stand-in SDKs share this one: it sits on this machine only (loopback address) and records
// every camera all the time. This file is compiled into ipropsapi, EvApi and VIApi.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ASM970.Lib.RecorderStandIn
{
    /// <summary>
    /// 代役レコーダー（この機械の上で全カメラを常時録画している）
    /// </summary>
    internal static class StandInRecorder
    {
        #region 定数
        /// <summary>録画1秒分の大きさ（バイト）</summary>
        internal const int FRAME_SIZE = 1024;
        /// <summary>日時の書式（呼び出し側と同じ）</summary>
        internal const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region 処理
        /// <summary>
        /// そのアドレスに代役レコーダーがあるか（ループバックアドレスだけ）
        /// </summary>
        /// <param name="ipAddr">レコーダーのIPアドレス</param>
        /// <returns>ある場合 true</returns>
        internal static bool IsKnown(string ipAddr)
        {
            IPAddress ip;
            return IPAddress.TryParse(ipAddr, out ip) && IPAddress.IsLoopback(ip);
        }

        /// <summary>
        /// 区間の録画をファイルに書き出す。1秒ごとに、時刻とカメラを記した FRAME_SIZE バイトの行を書く。
        /// キャンセルされたらそこで止める
        /// </summary>
        /// <param name="path">保存先ファイル</param>
        /// <param name="startTime">開始日時（yyyy/MM/dd HH:mm:ss）</param>
        /// <param name="endTime">終了日時（yyyy/MM/dd HH:mm:ss）</param>
        /// <param name="camera">カメラの表示名</param>
        /// <param name="isCancelled">キャンセルされたか</param>
        internal static void WriteSpan(string path, string startTime, string endTime, string camera, Func<bool> isCancelled)
        {
            DateTime start = DateTime.Parse(startTime, CultureInfo.InvariantCulture);
            DateTime end = DateTime.Parse(endTime, CultureInfo.InvariantCulture);
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.ASCII))
            {
                for (DateTime time = start; time < end && !isCancelled(); time = time.AddSeconds(1))
                {
                    string frame = time.ToString(TIME_FORMAT, CultureInfo.InvariantCulture) + " " + camera;
                    writer.Write(frame.PadRight(FRAME_SIZE - 2) + "\r\n");
                }
            }
        }

        /// <summary>
        /// 仕事を別スレッドで行い、終わったら呼び出し元のスレッド（SynchronizationContext があればそこ）で
        /// 完了を通知する
        /// </summary>
        /// <param name="work">仕事</param>
        /// <param name="done">完了通知（仕事が失敗した場合はその例外、成功時は null）</param>
        internal static void Run(Action work, Action<Exception> done)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Exception error = null;
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (context != null)
                {
                    context.Post(delegate { done(error); }, null);
                }
                else
                {
                    done(error);
                }
            });
        }
        #endregion
    }
}
