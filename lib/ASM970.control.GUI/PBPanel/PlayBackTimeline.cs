/*
 * Holds the data behind one playback timeline: the rows shown (one per monitor), the recording
 * spans and alarms returned by database queries, and the set of queries still pending. The caller
 * calls ClearRequests before reloading, then AddRequest for each query it sends. It passes each
 * answer to TakeResult, which accepts only answers that are still pending, so results left over
 * from an earlier load are dropped. Drawing code then reads GetBars and GetAlarms for each row and
 * range, using the alarm and camera maps set through SetAlm2Cam and SetCam2RecIPA.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ASM970.control.GUI.PBPanel
{
    /// <summary>
    /// 再生パネルのタイムライン1本分（単独再生・同期再生ごと）のデータ:
    /// 表示する行（モニタ1面ずつ）、データベースから受け取った録画区間とアラーム、問い合わせ中の要求
    /// </summary>
    public class PlayBackTimeline
    {
        #region 型
        /// <summary>
        /// タイムラインの1行（モニタ1面分）
        /// </summary>
        public class Row
        {
            /// <summary>モニタID</summary>
            public int MonitorID { get; set; }
            /// <summary>カメラのキー（グローバル番号、又は ユニットID*100000+カメラID）。録画機だけの行は -1</summary>
            public int CamKey { get; set; }
            /// <summary>録画機のキー（ユニットID*100000+録画機ID）。カメラの行は -1</summary>
            public int RecKey { get; set; }
            /// <summary>表示名</summary>
            public string Title { get; set; }
            /// <summary>同期再生の対象に選ばれているか</summary>
            public bool Selected { get; set; }
        }

        /// <summary>
        /// 時間の区間
        /// </summary>
        public struct Span
        {
            /// <summary>開始</summary>
            public DateTime Start;
            /// <summary>終了</summary>
            public DateTime End;
        }
        #endregion

        #region メンバ
        /// <summary>問い合わせ中の要求（"IPアドレス|種別"）</summary>
        private readonly HashSet<string> m_Requests = new HashSet<string>();
        /// <summary>カメラのキー毎の録画区間</summary>
        private readonly Dictionary<int, List<Span>> m_Records = new Dictionary<int, List<Span>>();
        /// <summary>アラーム（アラームID, 発生日時）</summary>
        private readonly List<KeyValuePair<int, DateTime>> m_Alarms = new List<KeyValuePair<int, DateTime>>();
        /// <summary>アラームID → 発生元カメラID</summary>
        private Dictionary<int, int> m_Alm2Cam = new Dictionary<int, int>();
        /// <summary>カメラのキー → "ユニットID,録画機IPアドレス"</summary>
        private Dictionary<int, string> m_Cam2RecIPA = new Dictionary<int, string>();
        #endregion

        #region プロパティ
        /// <summary>表示する行</summary>
        public List<Row> Rows { get; } = new List<Row>();

        /// <summary>カメラIDがグローバル番号か</summary>
        public bool IsGlobal { get; set; }

        /// <summary>タイムラインの現在位置（再生位置に追従し、利用者がクリックで選ぶ）</summary>
        public DateTime Cursor { get; set; } = DateTime.Now;

        /// <summary>最後に読み込んだ日（その前日から翌日までのデータを持つ）</summary>
        public DateTime LoadedDay { get; set; } = DateTime.Today;
        #endregion

        #region 行
        /// <summary>
        /// モニタの行を設定する（同じモニタの行は置き換える）
        /// </summary>
        public void SetRow(int monitorID, int camKey, int recKey, string title)
        {
            // A row is keyed by monitor ID, so calling again for the same monitor updates that row
            // in place and keeps its Selected flag.
            Row row = Rows.Find(r => r.MonitorID == monitorID);
            if (row == null)
            {
                // New rows start selected, so a newly added monitor takes part in synchronized
                // playback unless it is deselected.
                row = new Row { MonitorID = monitorID, Selected = true };
                Rows.Add(row);
            }
            row.CamKey = camKey;
            row.RecKey = recKey;
            row.Title = title;
        }

        /// <summary>
        /// 選ばれている行のカメラ（データベースへの問い合わせ用に 'キー' の形）
        /// </summary>
        public string[] SelectedCamIDs()
        {
            // Rows that only show a recorder (CamKey -1) are skipped. Distinct makes a camera
            // shown on two monitors appear once in the query list.
            return Rows.Where(r => r.Selected && r.CamKey >= 0).Select(r => "'" + r.CamKey.ToString() + "'").Distinct().ToArray();
        }

        /// <summary>
        /// 選ばれている行のモニタID
        /// </summary>
        public int[] SelectedMonIDs()
        {
            // Only positive monitor IDs are returned, so zero and negative IDs never reach the
            // caller.
            return Rows.Where(r => r.Selected && r.MonitorID > 0).Select(r => r.MonitorID).Distinct().ToArray();
        }

        /// <summary>
        /// カメラを録画している録画機のIPアドレス（分からなければ空文字）
        /// </summary>
        public string RecorderOf(int camKey)
        {
            string val;
            if (m_Cam2RecIPA.TryGetValue(camKey, out val))
            {
                // The stored value is "unitID,address", and only the text after the first comma is
                // returned; for "3,X" this gives "X". A value with no comma gives IndexOf -1, so
                // the whole string is returned.
                return val.Substring(val.IndexOf(',') + 1);
            }
            return string.Empty;
        }
        #endregion

        #region データベースの結果
        /// <summary>
        /// アラームID → 発生元カメラIDの対応を設定する（写しを持つ）
        /// </summary>
        public void SetAlm2Cam(Dictionary<int, int> dic)
        {
            // Copying means the caller's later changes to its dictionary do not affect this
            // timeline.
            m_Alm2Cam = new Dictionary<int, int>(dic);
        }

        /// <summary>
        /// カメラのキー → "ユニットID,録画機IPアドレス" の対応を設定する（写しを持つ）
        /// </summary>
        public void SetCam2RecIPA(Dictionary<int, string> dic)
        {
            m_Cam2RecIPA = new Dictionary<int, string>(dic);
        }

        /// <summary>
        /// 問い合わせ中の要求と受け取ったデータを消す（読み込み直しの前）
        /// </summary>
        public void ClearRequests()
        {
            m_Requests.Clear();
            // Received data is cleared together with the pending set, so a reload builds its spans
            // and alarms from empty and never merges with the old load.
            m_Records.Clear();
            m_Alarms.Clear();
        }

        /// <summary>
        /// 問い合わせ中の要求を足す
        /// </summary>
        public void AddRequest(string ipa, int reqType)
        {
            // The key joins address and type. Adding the same query twice leaves one entry, so a
            // single TakeResult clears it.
            m_Requests.Add(ipa + "|" + reqType.ToString());
        }

        /// <summary>
        /// 問い合わせ中の要求を除く（問い合わせに失敗した）
        /// </summary>
        public void DelRequest(string ipa, int reqType)
        {
            m_Requests.Remove(ipa + "|" + reqType.ToString());
        }

        /// <summary>問い合わせ中の要求が残っているか</summary>
        public bool IsLoading
        {
            get { return m_Requests.Count > 0; }
        }

        /// <summary>
        /// データベースの結果を受け取る。問い合わせ中でない結果（読み込み直し前の古い結果）は捨てる。
        /// 録画データは列 CameraID, StartTime, EndTime、アラーム履歴は列 AlarmID, AlarmTime
        /// </summary>
        /// <param name="ipa">問い合わせたサーバのIPアドレス</param>
        /// <param name="reqType">要求の種別</param>
        /// <param name="dt">結果（失敗時はnull）</param>
        /// <returns>受け取った場合 true</returns>
        public bool TakeResult(string ipa, int reqType, DataTable dt)
        {
            // Remove returns false when the query is not pending, for example after ClearRequests,
            // so its stale rows are never added.
            if (!m_Requests.Remove(ipa + "|" + reqType.ToString()))
            {
                return false;
            }
            // A failed query (null table) still counts as answered, so IsLoading can become false.
            if (dt == null)
            {
                return true;
            }
            foreach (DataRow row in dt.Rows)
            {
                // The table's kind is decided by its columns: a CameraID column marks recording
                // spans, otherwise an AlarmID column marks alarm history, and any other table adds
                // nothing.
                if (dt.Columns.Contains("CameraID"))
                {
                    int key = Convert.ToInt32(row["CameraID"]);
                    List<Span> spans;
                    if (!m_Records.TryGetValue(key, out spans))
                    {
                        spans = new List<Span>();
                        m_Records.Add(key, spans);
                    }
                    // Spans are appended unsorted and may overlap or repeat across servers;
                    // GetBars sorts and merges them when drawing.
                    spans.Add(new Span { Start = Convert.ToDateTime(row["StartTime"]), End = Convert.ToDateTime(row["EndTime"]) });
                }
                else if (dt.Columns.Contains("AlarmID"))
                {
                    m_Alarms.Add(new KeyValuePair<int, DateTime>(Convert.ToInt32(row["AlarmID"]), Convert.ToDateTime(row["AlarmTime"])));
                }
            }
            return true;
        }
        #endregion

        #region 表示
        /// <summary>
        /// カメラの録画区間を表示範囲で切り、重なる・接する区間をつないだ帯にする（開始順）
        /// </summary>
        public List<Span> GetBars(int camKey, DateTime from, DateTime to)
        {
            List<Span> bars = new List<Span>();
            List<Span> spans;
            if (!m_Records.TryGetValue(camKey, out spans))
            {
                return bars;
            }
            // Only spans that overlap the range are kept, and a span that only touches from or to
            // is excluded. Sorting by start is what lets the loop merge each span with the last
            // bar only.
            foreach (Span s in spans.Where(s => s.End > from && s.Start < to).OrderBy(s => s.Start))
            {
                Span cut = new Span { Start = s.Start < from ? from : s.Start, End = s.End > to ? to : s.End };
                // A span that starts at or before the last bar's end, including one that only
                // touches it, extends that bar. Example with range 10:10 to 12:00: spans
                // 10:00-10:30, 10:20-10:40 and 10:30-11:00 become one bar, 10:10-11:00.
                if (bars.Count > 0 && cut.Start <= bars[bars.Count - 1].End)
                {
                    Span last = bars[bars.Count - 1];
                    if (cut.End > last.End)
                    {
                        last.End = cut.End;
                        // Span is a struct, so the changed copy must be written back to the list,
                        // or the bar's end would stay unchanged.
                        bars[bars.Count - 1] = last;
                    }
                }
                else
                {
                    bars.Add(cut);
                }
            }
            return bars;
        }

        /// <summary>
        /// カメラの表示範囲内のアラーム発生日時。アラームの発生元カメラIDは、グローバル番号でなければ
        /// ユニット内の番号なので、キーの下5桁と比べる
        /// </summary>
        public List<DateTime> GetAlarms(int camKey, DateTime from, DateTime to)
        {
            // Without global numbering, the key is unitID*100000+cameraID, so for example key
            // 300012 is compared as camera 12.
            int camID = IsGlobal ? camKey : camKey % 100000;
            List<DateTime> times = new List<DateTime>();
            foreach (KeyValuePair<int, DateTime> alm in m_Alarms)
            {
                int src;
                // Alarms with no known source camera are skipped. The range check includes from
                // and excludes to, and times are returned in the order they were received.
                if (m_Alm2Cam.TryGetValue(alm.Key, out src) && src == camID && alm.Value >= from && alm.Value < to)
                {
                    times.Add(alm.Value);
                }
            }
            return times;
        }

        /// <summary>
        /// 録画機の切替履歴（列 RecType, StartTime, EndTime（UTC の yyyyMMddHHmmss）, MainIPA, BackupIPA …）から、
        /// 主録画機 ipa に代わって予備録画機が録画した期間（RecType が 0 以外の行。ローカル時刻）とその行
        /// </summary>
        /// <param name="history">切替履歴（null 可）</param>
        /// <param name="ipa">主録画機のIPアドレス</param>
        public static List<KeyValuePair<Span, DataRow>> BackupPeriods(DataTable history, string ipa)
        {
            List<KeyValuePair<Span, DataRow>> periods = new List<KeyValuePair<Span, DataRow>>();
            if (history == null)
            {
                return periods;
            }
            foreach (DataRow row in history.Rows)
            {
                DateTime start;
                DateTime end;
                // The row must name this exact main recorder and have a nonzero RecType. Rows
                // whose times do not parse as yyyyMMddHHmmss are skipped instead of throwing.
                if (Convert.ToString(row["MainIPA"]) == ipa && Convert.ToInt32(row["RecType"]) != 0 &&
                    DateTime.TryParseExact(Convert.ToString(row["StartTime"]), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out start) &&
                    DateTime.TryParseExact(Convert.ToString(row["EndTime"]), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out end))
                {
                    // With AssumeUniversal and no AdjustToUniversal, the parsed times are
                    // converted from UTC to local time. The source row is kept with each period so
                    // the caller can read its other columns.
                    periods.Add(new KeyValuePair<Span, DataRow>(new Span { Start = start, End = end }, row));
                }
            }
            return periods;
        }
        #endregion
    }
}
