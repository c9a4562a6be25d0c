// Stand-in: the ipropsapi recorder SDK's recording search. It asks the stand-in recorder of
// StandInRecorder.cs, which records every camera all the time, instead of real recorders.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using ASM970.Lib.RecorderStandIn;

namespace ASM970.Lib.ipropsapi
{
    /// <summary>
    /// 検索終了通知
    /// </summary>
    /// <param name="arg">検索結果</param>
    public delegate void onSearchEnd_DLG(SearchEndArg arg);

    /// <summary>
    /// 検索エラー通知（カメラごと）
    /// </summary>
    /// <param name="arg">エラーになったカメラ</param>
    public delegate void onError_DLG(onErrorArg arg);

    /// <summary>
    /// 検索終了の引数
    /// </summary>
    public class SearchEndArg : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">検索結果</param>
        public SearchEndArg(string result)
        {
            Result = result;
        }

        /// <summary>
        /// 検索結果。見つかった録画1件につき1行（改行区切り）で「カメラID,開始日時,終了日時」（yyyy/MM/dd HH:mm:ss）
        /// </summary>
        public string Result { get; private set; }
    }

    /// <summary>
    /// 検索エラーの引数
    /// </summary>
    public class onErrorArg : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">エラーになったカメラID</param>
        public onErrorArg(string result)
        {
            Result = result;
        }

        /// <summary>エラーになったカメラID</summary>
        public string Result { get; private set; }
    }

    /// <summary>
    /// 検索条件（カメラ1台分）
    /// </summary>
    public class SearchInfo
    {
        /// <summary>カメラID（結果とエラーに載る）</summary>
        public string CameraID { get; set; }
        /// <summary>録画しているレコーダーのIPアドレス</summary>
        public string IPAddr { get; set; }
        /// <summary>レコーダーのHTTPポート</summary>
        public int HttpPort { get; set; }
        /// <summary>開始日時（ローカル時刻）</summary>
        public DateTime StartTime { get; set; }
        /// <summary>終了日時（ローカル時刻）</summary>
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// レコーダーの録画検索
    /// </summary>
    public class PSAPI_Service
    {
        #region 定数
        /// <summary>検索中</summary>
        private const int ERR_SEARCHING = -1;
        #endregion

        #region メンバ
        private readonly List<SearchInfo> m_SearchInfo = new List<SearchInfo>();
        private DataTable m_RecorderHistory;
        private volatile bool m_IsSearch;
        private volatile bool m_Cancel;
        #endregion

        #region プロパティ・イベント
        /// <summary>検索中か</summary>
        public bool IsSearch
        {
            get { return m_IsSearch; }
        }

        /// <summary>検索終了（検索を始めたスレッドへ、キャンセル時も必ず1回）</summary>
        public event onSearchEnd_DLG onSearchEnd;
        /// <summary>検索エラー（検索スレッドから、レコーダーに届かなかったカメラごと）</summary>
        public event onError_DLG onErrorEvent;
        #endregion

        #region 検索
        /// <summary>
        /// 検索条件を消す
        /// </summary>
        public void ClearSearchInfo()
        {
            m_SearchInfo.Clear();
        }

        /// <summary>
        /// 検索条件を足す
        /// </summary>
        /// <param name="info">カメラ1台分の検索条件</param>
        public void AddSearchInfo(SearchInfo info)
        {
            m_SearchInfo.Add(info);
        }

        /// <summary>
        /// 冗長化NDRの切替履歴を設定する（列 RecType, StartTime, EndTime（UTC の yyyyMMddHHmmss）,
        /// MainIPA, MainPort, BackupIPA, BackupPort）。写しを持つ
        /// </summary>
        /// <param name="dt">切替履歴</param>
        public void SetRecorderHistory(DataTable dt)
        {
            m_RecorderHistory = dt.Copy();
        }

        /// <summary>
        /// 検索を始める。結果は onErrorEvent と onSearchEnd で通知する
        /// </summary>
        /// <returns>0=開始、負=検索中</returns>
        public int StartSearch()
        {
            if (m_IsSearch)
            {
                return ERR_SEARCHING;
            }
            m_IsSearch = true;
            m_Cancel = false;
            List<SearchInfo> infos = new List<SearchInfo>(m_SearchInfo);
            DataTable history = m_RecorderHistory;
            StringBuilder result = new StringBuilder();
            StandInRecorder.Run(delegate
            {
                foreach (SearchInfo info in infos)
                {
                    if (m_Cancel)
                    {
                        break;
                    }
                    if (StandInRecorder.IsKnown(RecorderAt(history, info)))
                    {
                        // 常時録画なので、区間全体が1件の録画
                        result.AppendLine(info.CameraID + "," +
                            info.StartTime.ToString(StandInRecorder.TIME_FORMAT, CultureInfo.InvariantCulture) + "," +
                            info.EndTime.ToString(StandInRecorder.TIME_FORMAT, CultureInfo.InvariantCulture));
                    }
                    else if (onErrorEvent != null)
                    {
                        onErrorEvent(new onErrorArg(info.CameraID));
                    }
                }
            },
            delegate(Exception error)
            {
                m_IsSearch = false;
                if (onSearchEnd != null)
                {
                    onSearchEnd(new SearchEndArg(result.ToString()));
                }
            });
            return 0;
        }

        /// <summary>
        /// 検索をキャンセルする（検索終了は onSearchEnd で通知される）
        /// </summary>
        public void CancelSearch()
        {
            m_Cancel = true;
        }

        /// <summary>
        /// 検索開始時刻に録画していたレコーダーのアドレス。切替履歴でアドレスとポートが主か予備に合い、
        /// 期間がその時刻を含む最初の行が決める（RecType 0=主、他=予備）。無ければ検索条件のアドレス
        /// </summary>
        /// <param name="history">切替履歴（null 可）</param>
        /// <param name="info">検索条件</param>
        /// <returns>レコーダーのIPアドレス</returns>
        private static string RecorderAt(DataTable history, SearchInfo info)
        {
            if (history == null)
            {
                return info.IPAddr;
            }
            long time = long.Parse(info.StartTime.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            foreach (DataRow row in history.Rows)
            {
                string mainIPA = row["MainIPA"] as string;
                string backupIPA = row["BackupIPA"] as string;
                bool isMain = mainIPA == info.IPAddr && Convert.ToInt32(row["MainPort"]) == info.HttpPort;
                bool isBackup = backupIPA == info.IPAddr && Convert.ToInt32(row["BackupPort"]) == info.HttpPort;
                if ((isMain || isBackup) && Convert.ToInt64(row["StartTime"]) <= time && time <= Convert.ToInt64(row["EndTime"]))
                {
                    return Convert.ToInt32(row["RecType"]) == 0 ? mainIPA : backupIPA;
                }
            }
            return info.IPAddr;
        }
        #endregion
    }
}
