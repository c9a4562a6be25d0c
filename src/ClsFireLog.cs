/*
 * Runs a fire log search on a thread pool thread over a list of control PCs and reports the result
 * once through FRSEndEvent. StartSearch copies the list and the filter properties before queuing,
 * so changing them during a search has no effect on it. When the caller has a synchronization
 * context, the end event is posted back to it. Search reads each PC's day files through
 * ClsLogFtp.ReadDays and turns matching lines into Log elements of a FireLog XML text, up to
 * MAX_COUNT of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using ASM970.Lib.LogSearch;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.FRPanel;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 火災ログ検索。火災受信機を持つ各ユニットの制御PC（主系、読めなければ予備系）から日毎の火災ログ
    /// FireLog/FireLog_yyyyMMdd.log（1行 "yyyy/MM/dd HH:mm:ss,火災受信機ID,区域,番地,状態"）をFTPで読み、
    /// 期間・区域・番地・種別（0:一般=全て 1:火災=状態が Fire）で絞り込んで、
    /// 結果XMLと件数を FRSEndEvent で知らせる（StartSearch を呼んだ画面のスレッドで）
    /// </summary>
    public class ClsFireLog
    {
        #region 定数
        /// <summary>検索結果の上限件数</summary>
        public const int MAX_COUNT = 1000;

        /// <summary>サーバ上の火災ログ</summary>
        private const string LOG_PATH = "FireLog/FireLog_{0}.log";

        /// <summary>ログの日時書式</summary>
        private const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region メンバ
        /// <summary>検索する制御PC（ユニットID, [0]主系 [1]予備系）</summary>
        private readonly List<KeyValuePair<int, string[]>> m_mpuList = new List<KeyValuePair<int, string[]>>();

        /// <summary>検索中</summary>
        private bool m_blnSearching;

        /// <summary>ログ</summary>
        private readonly ClsOutputCtrLog m_log = new ClsOutputCtrLog();
        #endregion

        #region イベント
        /// <summary>検索終了</summary>
        public event EventHandler<FRSEndEventArg> FRSEndEvent;
        #endregion

        #region プロパティ
        /// <summary>開始日時</summary>
        public DateTime StartDttm { get; set; }

        /// <summary>終了日時</summary>
        public DateTime EndDttm { get; set; }

        /// <summary>区域（空は全て）</summary>
        public string zone { get; set; }

        /// <summary>番地（空は全て）</summary>
        public string addr { get; set; }

        /// <summary>ログ種別（0:一般 1:火災）</summary>
        public int sKind { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 検索する制御PCを加える
        /// </summary>
        public void AddToMpuList(int unitId, string mainIPA, string backupIPA)
        {
            // Units are not checked for duplicates, so adding the same unit twice reads its logs
            // twice.
            m_mpuList.Add(new KeyValuePair<int, string[]>(unitId, new[] { mainIPA, backupIPA }));
        }

        /// <summary>
        /// 検索する制御PCを全て除く
        /// </summary>
        public void ClearMPUList()
        {
            m_mpuList.Clear();
        }

        /// <summary>
        /// 検索する制御PCをログに書く
        /// </summary>
        public void DumpMPUList()
        {
            foreach (KeyValuePair<int, string[]> mpu in m_mpuList)
            {
                m_log.OutputLog("[FIRE]ClsFireLog MPU UnitID=" + mpu.Key.ToString() + " MainIPA=" + mpu.Value[0] + " BackupIPA=" + mpu.Value[1], LogLevel.INFO);
            }
        }

        /// <summary>
        /// 検索する制御PCが無いか
        /// </summary>
        public bool IsEmptyMPUList()
        {
            return m_mpuList.Count == 0;
        }

        /// <summary>
        /// 設定した条件で検索を始める
        /// </summary>
        /// <returns>0:開始 -1:検索中</returns>
        public int StartSearch()
        {
            // A call made while a search runs is refused with -1 and raises no event.
            if (m_blnSearching)
            {
                return -1;
            }
            m_blnSearching = true;
            KeyValuePair<int, string[]>[] mpus = m_mpuList.ToArray();
            DateTime start = StartDttm, end = EndDttm;
            string zoneText = zone, addrText = addr;
            int kind = sKind;
            // Captured on the calling thread, so from a UI thread the end event runs back there;
            // with no context, the event is raised on the pool thread.
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
            {
                FRSEndEventArg arg = Search(mpus, start, end, zoneText, addrText, kind);
                // The flag is cleared before the event is raised or posted, so a handler can start
                // the next search.
                m_blnSearching = false;
                if (context != null)
                {
                    context.Post(new SendOrPostCallback(raiseFRSEnd), arg);
                }
                else
                {
                    raiseFRSEnd(arg);
                }
            });
            return 0;
        }

        /// <summary>
        /// 検索終了を通知する
        /// </summary>
        private void raiseFRSEnd(object arg)
        {
            if (FRSEndEvent != null)
            {
                FRSEndEvent(this, (FRSEndEventArg)arg);
            }
        }

        /// <summary>
        /// 検索する（ワーカースレッド）
        /// </summary>
        private FRSEndEventArg Search(KeyValuePair<int, string[]>[] mpus, DateTime start, DateTime end, string zoneText, string addrText, int kind)
        {
            XElement result = new XElement("FireLog");
            int count = 0;
            try
            {
                foreach (KeyValuePair<int, string[]> mpu in mpus)
                {
                    // Both addresses go to ReadDays; a false result is logged as no server reached
                    // for that unit, and the search moves on to the next unit.
                    bool reached = ClsLogFtp.ReadDays(mpu.Value, LOG_PATH, start, end, line =>
                    {
                        string[] f = line.Split(',');
                        DateTime time;
                        // A line is skipped once MAX_COUNT results are held, or if it has fewer
                        // than five fields, an unreadable time or a time outside the period, or
                        // fails the zone, address or kind filter; a zone field "07" matches zone
                        // "7", and kind 1 keeps only states containing Fire.
                        if (count >= MAX_COUNT || f.Length < 5
                            || !DateTime.TryParseExact(f[0], TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                            || time < start || time > end
                            || (!string.IsNullOrEmpty(zoneText) && !SameNumber(zoneText, f[2]))
                            || (!string.IsNullOrEmpty(addrText) && !SameNumber(addrText, f[3]))
                            || (kind == 1 && !f[4].Contains("Fire")))
                        {
                            return;
                        }
                        // Fields are copied as text into attributes, with the second field going
                        // out as UnitID.
                        result.Add(new XElement("Log", new XAttribute("Time", f[0]), new XAttribute("UnitID", f[1]),
                                                new XAttribute("Zone", f[2]), new XAttribute("Addr", f[3]), new XAttribute("State", f[4])));
                        count++;
                    });
                    if (!reached)
                    {
                        m_log.OutputLog("[ERROR]ClsFireLog no log server reached UnitID=" + mpu.Key.ToString(), LogLevel.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                // 予期しない失敗でも終了は知らせる
                m_log.OutputLog("[ERROR]ClsFireLog " + ex.Message, LogLevel.ERROR);
            }
            // Whatever was gathered before a failure is still returned with its count, so every
            // started search ends with exactly one event.
            return new FRSEndEventArg { LogKind = kind, Count = count, Result = result.ToString() };
        }

        /// <summary>
        /// 同じ数か（"07" と "7" は同じ）
        /// </summary>
        private static bool SameNumber(string a, string b)
        {
            int x, y;
            // Both sides must parse as integers, so a non-numeric zone or address filter matches
            // no line.
            return int.TryParse(a, out x) && int.TryParse(b, out y) && x == y;
        }
        #endregion
    }
}
