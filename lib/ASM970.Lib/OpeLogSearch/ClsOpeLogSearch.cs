/*
 * Searches the operation logs that clients uploaded to the control PC, one folder per client, and
 * reports the matching lines through onOpelogSearchEnd from a thread-pool worker. SetSearchParam
 * stores the criteria, and StartSearch copies them into locals so later calls do not affect a
 * running search. m_nSearching, switched with Interlocked.Exchange, allows one search at a time.
 * The worker uses the given clients or lists the client folders on the first reachable host, then
 * reads each client's daily files through ClsLogFtp.ReadDays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ASM970.Lib.LogSearch;
using ASM970.Lib.OperationLog;

namespace ASM970.Lib.OpeLogSearch
{
    /// <summary>
    /// 操作ログ検索。
    /// 各クライアントがFTPで制御PCへ送った操作ログ OpeLog/クライアント名/OpeLog_yyyyMMdd.log
    /// （clsCtrlOpeLog の書式）を主系（読めなければ予備系）から読み、期間・操作種別・操作者・クライアントで
    /// 絞り込んで、終了を onOpelogSearchEnd で知らせる（別スレッドから）
    /// </summary>
    public class ClsOpeLogSearch
    {
        #region 定数
        /// <summary>検索結果の上限件数</summary>
        private const int MAX_COUNT = 1000;
        #endregion

        #region イベント
        /// <summary>
        /// 検索終了の引数
        /// </summary>
        public class SearchEndArg : EventArgs
        {
            /// <summary>
            /// 検索結果：1件1行 "日時,ユニットID,クライアント,操作者,操作種別,操作,対象,結果"
            /// </summary>
            public string Result { get; set; }

            /// <summary>件数（0:該当なし -1:サーバに接続できない）</summary>
            public int Count { get; set; }
        }

        /// <summary>検索終了通知</summary>
        public delegate void onOpelogSearchEnd_DLG(SearchEndArg arg);

        /// <summary>検索終了通知</summary>
        public event onOpelogSearchEnd_DLG onOpelogSearchEnd;
        #endregion

        #region メンバ
        /// <summary>[0]主系 [1]予備系</summary>
        private string[] m_IP;

        /// <summary>ユニットID</summary>
        private int m_nUnitID;

        /// <summary>操作種別（空は全て）</summary>
        private List<string> m_opeTypes;

        /// <summary>操作者（空は全て）</summary>
        private List<string> m_operators;

        /// <summary>クライアント（空は全て）</summary>
        private List<string> m_clients;

        /// <summary>検索中</summary>
        private int m_nSearching;
        #endregion

        #region メソッド
        /// <summary>
        /// 検索条件を設定する
        /// </summary>
        /// <param name="IP">[0]主系 [1]予備系</param>
        /// <param name="unitID">ユニットID</param>
        /// <param name="opetypelist">操作種別（"AlmPanel" または "AlmPanel.ACK"）</param>
        /// <param name="operatorlist">操作者</param>
        /// <param name="clientlist">クライアント</param>
        public void SetSearchParam(string[] IP, int unitID, IEnumerable opetypelist, IEnumerable operatorlist, IEnumerable clientlist)
        {
            m_IP = IP;
            m_nUnitID = unitID;
            // Each list is turned into strings by Texts; an empty or null list means no filter for
            // that criterion.
            m_opeTypes = Texts(opetypelist);
            m_operators = Texts(operatorlist);
            m_clients = Texts(clientlist);
        }

        /// <summary>
        /// 検索を開始する
        /// </summary>
        /// <returns>0:開始 -1:検索中</returns>
        public int StartSearch(DateTime startTime, DateTime endTime)
        {
            // Exchange sets the flag and returns its old value in one step, so of two concurrent
            // calls only one sees 0 and starts.
            if (Interlocked.Exchange(ref m_nSearching, 1) == 1)
            {
                return -1;
            }
            string[] ip = m_IP;
            int unitID = m_nUnitID;
            List<string> opeTypes = m_opeTypes, operators = m_operators, clients = m_clients;
            ThreadPool.QueueUserWorkItem(state =>
            {
                StringBuilder sb = new StringBuilder();
                int count = 0;
                bool reached = false;
                try
                {
                    // クライアントの指定が無ければサーバ上の全クライアント
                    List<string> names = clients;
                    // Listing stops at the first host that answers; a missing folder yields an
                    // empty list and so a reached search with no results.
                    if (names.Count == 0)
                    {
                        names = null;
                        foreach (string host in ip.Where(h => !string.IsNullOrEmpty(h)))
                        {
                            try
                            {
                                names = ClsLogFtp.List(host, clsCtrlOpeLog.FTP_DIR);
                                break;
                            }
                            catch (WebException)
                            {
                                // 次のサーバ（予備系）へ
                            }
                        }
                    }
                    // names is null only when listing failed on every host, which reports -1.
                    reached = (names != null);
                    foreach (string client in names ?? new List<string>())
                    {
                        // &= does not short-circuit, so every client is still read after one
                        // fails, but a single client whose logs no host could serve makes the
                        // whole result -1.
                        reached &= ClsLogFtp.ReadDays(ip, clsCtrlOpeLog.FTP_DIR + "/" + client + "/" + clsCtrlOpeLog.FILE_NAME + "_{0}.log", startTime, endTime, line =>
                        {
                            // "yyyy/MM/dd HH:mm:ss.fff [LVn] クライアント,操作者,操作種別,操作,対象,結果"
                            int pos = line.IndexOf("] ");
                            // A line without "] " yields no fields and is skipped; the first six
                            // fields are client, operator, type, operation, target and result.
                            string[] f = (pos < 0) ? new string[0] : line.Substring(pos + 2).Split(',');
                            DateTime time;
                            // The timestamp is the first 23 characters, and Math.Min keeps
                            // Substring from throwing on shorter lines; a type filter matches
                            // either the bare type or type.operation, such as AlmPanel.ACK, and
                            // the client field is not checked because clients were already chosen
                            // by folder.
                            if (count >= MAX_COUNT || f.Length < 6
                                || !DateTime.TryParseExact(line.Substring(0, Math.Min(line.Length, 23)), "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                                || time < startTime || time > endTime
                                || (operators.Count > 0 && !operators.Contains(f[1]))
                                || (opeTypes.Count > 0 && !opeTypes.Contains(f[2]) && !opeTypes.Contains(f[2] + "." + f[3])))
                            {
                                return;
                            }
                            // The time is written to whole seconds and prefixed with unitID; all
                            // fields are rejoined, so any beyond the sixth stay in the line.
                            sb.AppendLine(time.ToString("yyyy/MM/dd HH:mm:ss") + "," + unitID + "," + string.Join(",", f));
                            count++;
                        });
                    }
                }
                catch (Exception)
                {
                    // Any exception not caught above ends the search with -1, even if lines were
                    // already collected.
                    reached = false;
                }
                // The flag is cleared before the event, so its handler can start another search.
                Interlocked.Exchange(ref m_nSearching, 0);
                if (onOpelogSearchEnd != null)
                {
                    onOpelogSearchEnd(new SearchEndArg { Result = sb.ToString(), Count = reached ? count : -1 });
                }
            });
            return 0;
        }

        /// <summary>
        /// 一覧の各要素を文字列にする（nullは空）
        /// </summary>
        private static List<string> Texts(IEnumerable list)
        {
            // Elements are converted with the invariant culture, so numbers do not pick up
            // locale-specific formatting.
            return (list == null) ? new List<string>() : list.Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToList();
        }
        #endregion
    }
}
