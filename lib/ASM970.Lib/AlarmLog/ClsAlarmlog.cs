/*
 * Searches the per-day alarm logs on the control PCs of one or more units and reports the matching
 * lines through an event. Units are queued with SetSearchGlobal or StartSearch, StartSearchGlobal
 * snapshots and clears the queue, and a thread-pool worker reads each unit's files through
 * ClsLogFtp.ReadDays, filters them by time and alarm ID and adds display names taken from the
 * alarm information XML. m_units doubles as the lock that guards both the queue and
 * m_blnSearching, which allows only one search at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ASM970.Lib.LogSearch;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;

namespace ASM970.Lib.AlarmLog
{
    /// <summary>
    /// アラームログ検索。
    /// 各ユニットの制御PC（主系、読めなければ予備系）から日毎のアラームログ
    /// AlarmLog/AlarmLog_yyyyMMdd.log（1行 "yyyy/MM/dd HH:mm:ss,アラームID,状態,発生元種別"）をFTPで読み、
    /// 期間とアラームIDで絞り込んで、終了を onAlarmlogSearchEnd で知らせる（別スレッドから）
    /// </summary>
    public class ClsAlarmlog
    {
        #region 定数
        /// <summary>検索結果の上限件数</summary>
        public const int MAX_COUNT = 1000;

        /// <summary>サーバ上のアラームログ</summary>
        private const string LOG_PATH = "AlarmLog/AlarmLog_{0}.log";

        /// <summary>ログの日時書式</summary>
        private const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region イベント
        /// <summary>
        /// 検索終了の引数
        /// </summary>
        public class SearchEndArg : EventArgs
        {
            /// <summary>
            /// 検索結果：1件1行 "日時,ユニットID,アラームID,状態,発生元種別,表示名"（日時順はユニット毎）
            /// </summary>
            public string Result { get; set; }

            /// <summary>件数（0:該当なし -1:サーバに接続できない）</summary>
            public int Count { get; set; }
        }

        /// <summary>検索終了通知</summary>
        public delegate void onAlarmlogSearchEnd_DLG(SearchEndArg arg);

        /// <summary>検索終了通知</summary>
        public event onAlarmlogSearchEnd_DLG onAlarmlogSearchEnd;
        #endregion

        #region メンバ
        /// <summary>
        /// 1ユニット分の検索条件
        /// </summary>
        private class SearchUnit
        {
            /// <summary>[0]主系 [1]予備系</summary>
            public string[] IP;
            /// <summary>アラームID</summary>
            public List<int> AlarmIDs;
            /// <summary>ユニットID</summary>
            public int UnitID;
            /// <summary>アラーム情報XML（無い時はnull）</summary>
            public string AlarmInfoXml;
        }

        /// <summary>登録済みの検索条件</summary>
        private readonly List<SearchUnit> m_units = new List<SearchUnit>();

        /// <summary>StartSearch で使うアラーム情報XML</summary>
        private string m_strAlarmInfoXml;

        /// <summary>検索中</summary>
        private bool m_blnSearching;
        #endregion

        #region メソッド
        /// <summary>
        /// StartSearch の結果に表示名を付けるためのアラーム情報（構造リスト7）を設定する
        /// </summary>
        public void SetAlarmInfoXml(ResultDat alarmInfo)
        {
            // A failed fetch stores null here, and StartSearch results then carry an empty display
            // name.
            m_strAlarmInfoXml = XmlOf(alarmInfo);
        }

        /// <summary>
        /// ユニット1つ分の検索条件を登録する（StartSearchGlobal でまとめて検索する）
        /// </summary>
        /// <param name="IP">[0]主系 [1]予備系</param>
        /// <param name="alarmIDs">アラームID（呼び出し元はこの後で一覧を消すので写しを持つ）</param>
        /// <param name="unitID">ユニットID</param>
        /// <param name="alarmInfo">アラーム情報（構造リスト7）</param>
        public void SetSearchGlobal(string[] IP, ArrayList alarmIDs, int unitID, ResultDat alarmInfo)
        {
            AddUnit(IP, alarmIDs, unitID, XmlOf(alarmInfo));
        }

        /// <summary>
        /// ユニット1つを検索する
        /// </summary>
        /// <returns>0:開始 -1:検索中</returns>
        public int StartSearch(string[] IP, ArrayList alarmIDs, DateTime startTime, DateTime endTime, int unitID)
        {
            // A running search makes this call return -1 before anything is cleared; otherwise
            // units registered through SetSearchGlobal are discarded, so only this unit is
            // searched.
            lock (m_units)
            {
                if (m_blnSearching)
                {
                    return -1;
                }
                m_units.Clear();
            }
            // The XML set by SetAlarmInfoXml is captured now, when the unit is registered, not
            // when the worker runs.
            AddUnit(IP, alarmIDs, unitID, m_strAlarmInfoXml);
            return StartSearchGlobal(startTime, endTime);
        }

        /// <summary>
        /// 登録済みの全ユニットを検索する（登録は消える）
        /// </summary>
        /// <returns>0:開始 -1:検索中</returns>
        public int StartSearchGlobal(DateTime startTime, DateTime endTime)
        {
            SearchUnit[] units;
            lock (m_units)
            {
                // While a search runs, -1 is returned and the registered units stay queued for the
                // next call.
                if (m_blnSearching)
                {
                    return -1;
                }
                m_blnSearching = true;
                // The snapshot is taken and the queue emptied under the same lock that sets the
                // flag, so units registered after this point belong to the next search.
                units = m_units.ToArray();
                m_units.Clear();
            }
            // A return of 0 only means the search started; the result arrives through
            // onAlarmlogSearchEnd, raised on the worker thread.
            ThreadPool.QueueUserWorkItem(state => Search(units, startTime, endTime));
            return 0;
        }

        /// <summary>
        /// 検索条件を登録する
        /// </summary>
        private void AddUnit(string[] IP, ArrayList alarmIDs, int unitID, string alarmInfoXml)
        {
            // alarmIDs is copied now; each element goes through Convert.ToInt32, so a numeric
            // string such as "12" becomes 12, and an element that cannot be converted throws to
            // the caller.
            SearchUnit unit = new SearchUnit
            {
                IP = IP,
                AlarmIDs = alarmIDs.Cast<object>().Select(o => Convert.ToInt32(o)).ToList(),
                UnitID = unitID,
                AlarmInfoXml = alarmInfoXml,
            };
            lock (m_units)
            {
                m_units.Add(unit);
            }
        }

        /// <summary>
        /// 検索する（ワーカースレッド）
        /// </summary>
        private void Search(SearchUnit[] units, DateTime startTime, DateTime endTime)
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            // With no units there is nothing to reach, so an empty search reports 0 rather than
            // -1.
            bool reached = (units.Length == 0);
            try
            {
                foreach (SearchUnit unit in units)
                {
                    Dictionary<int, string> names = DisplayNames(unit.AlarmInfoXml);
                    // count and sb are shared across all units, so MAX_COUNT caps the combined
                    // result; once it is hit, further lines are still read but ignored.
                    bool unitReached = ClsLogFtp.ReadDays(unit.IP, LOG_PATH, startTime, endTime, line =>
                    {
                        string[] f = line.Split(',');
                        DateTime time;
                        int id;
                        // Lines with fewer than four fields, an unparsable time or ID, a time
                        // outside the range or an unrequested ID are skipped; both bounds are
                        // inclusive and compare against the exact start and end times, not whole
                        // days.
                        if (count >= MAX_COUNT || f.Length < 4
                            || !DateTime.TryParseExact(f[0], TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                            || time < startTime || time > endTime
                            || !int.TryParse(f[1], out id) || !unit.AlarmIDs.Contains(id))
                        {
                            return;
                        }
                        string name;
                        // An ID missing from the XML leaves name null, which string.Join writes as
                        // an empty last field.
                        names.TryGetValue(id, out name);
                        sb.AppendLine(string.Join(",", f[0], unit.UnitID, id, f[2], f[3], name));
                        count++;
                    });
                    if (!unitReached)
                    {
                        ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsAlarmlog no log server reached UnitID=" + unit.UnitID.ToString(), LogLevel.ERROR);
                    }
                    // One reachable unit is enough for the search to count as reached; unreachable
                    // units are only logged.
                    reached |= unitReached;
                }
            }
            catch (Exception ex)
            {
                // アラーム情報XMLの不正など：接続できない時と同じく終了を知らせる
                ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsAlarmlog " + ex.Message, LogLevel.ERROR);
                reached = false;
            }
            lock (m_units)
            {
                // The flag is cleared before the event is raised, so a handler may start the next
                // search.
                m_blnSearching = false;
            }
            if (onAlarmlogSearchEnd != null)
            {
                // Count is -1 when no unit's server could be read or an exception ended the
                // search, even if some lines were already collected.
                onAlarmlogSearchEnd(new SearchEndArg { Result = sb.ToString(), Count = reached ? count : -1 });
            }
        }

        /// <summary>
        /// アラーム情報XMLから アラームID→表示名 を得る
        /// </summary>
        private static Dictionary<int, string> DisplayNames(string xml)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            if (xml != null)
            {
                // XElement.Parse throws on malformed XML, which Search turns into a -1 result;
                // every Alarm element at any depth with an integer LogicalID contributes, a
                // repeated ID keeps its last Display, and a missing Display becomes an empty
                // string.
                foreach (XElement el in XElement.Parse(xml).Descendants("Alarm"))
                {
                    int id;
                    if (int.TryParse((string)el.Attribute("LogicalID"), out id))
                    {
                        names[id] = ((string)el.Attribute("Display") ?? "").Trim();
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// 取得できたXML（取得失敗はnull）
        /// </summary>
        private static string XmlOf(ResultDat res)
        {
            return (res != null && res.ErrorCode != -1) ? res.XmlData : null;
        }
        #endregion
    }
}
