/*
 * Splits each selected search-result row into files of DivTime minutes and downloads them one
 * after another, each from whichever recorder was recording at the file's start time. Start builds
 * a queue of jobs and calls Next, which starts the first job a driver accepts. The driver then
 * reports the end or an error through the handlers wired in the constructor, and JobEnd counts the
 * result, closes the drivers and calls Next again. Only one job runs at a time, held in m_Current.
 * m_Cancel, m_Failed and the OK/NG counters are shared by all these steps. Cancel only raises the
 * flag and aborts the drivers, and the run ends when the running file reports its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ASM970.Lib.EvApi;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.VIApi;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.SRPanel
{
    /// <summary>
    /// 検索結果の録画を録画装置からダウンロードする（DivTime 分ごとのファイルに分けて1つずつ）。
    /// ASR500 のカメラID表にあるカメラは EvApi、VI-SVR の表にあるカメラは VIApi、他は ipropsapi の FTP を使う
    /// </summary>
    public class ResultDownload
    {
        #region 定数
        /// <summary>録画装置のFTPポート</summary>
        private const int FTP_PORT = 21;
        /// <summary>状態: 転送終了</summary>
        private const int STATUS_END = 0;
        /// <summary>データ種別: 映像のみ</summary>
        private const int DATA_VIDEO = 0;
        /// <summary>EvApi の機種コード（EV_FTPGET_ALT 0x80000000 付き。火災パネルと同じ）</summary>
        private const uint EV_DEVTYPE = 0x80000000u + 0x104u;
        /// <summary>VIApi の機種コード（VIAPI_DEVTYPE_VISVR = VIAPI_BASE + 0x4）</summary>
        private const uint VIAPI_DEVTYPE_VISVR = 0x104u;
        /// <summary>録画装置の Model に含まれる機種名（最後に合うものの番号で ipropsapi の機種コードを決める）</summary>
        private static readonly string[] RecorderDevType = new string[] { "RT4", "HD7", "HD6", "HD3", "ASR5", "VideoInsight", "NX4" };
        #endregion

        #region 型
        /// <summary>ファイル1つ分のダウンロード</summary>
        private class Job
        {
            /// <summary>録画検索に使った録画装置</summary>
            public clsRecorder Recorder;
            /// <summary>
            /// Start and End bound the piece of recording for this file, and End is at most Start
            /// plus DivTime; Path is the save path without an extension, built in Start.
            /// </summary>
            public DateTime Start;
            public DateTime End;
            public string Path;
        }
        #endregion

        #region メンバ
        /// <summary>録画検索に使った録画装置（カメラID → 録画装置）。検索パネルが検索条件を作るとき書く</summary>
        public static readonly Dictionary<string, clsRecorder> Recorders = new Dictionary<string, clsRecorder>();

        /// <summary>コントローラログ</summary>
        private readonly ClsOutputCtrLog m_log = new ClsOutputCtrLog();
        /// <summary>
        /// One instance per driver is kept for the object's life; the same instances are reused for
        /// every job and closed after each one in JobEnd.
        /// </summary>
        private readonly UserPsapi m_Ps = new UserPsapi();
        private readonly UserEvAPI m_Ev = new UserEvAPI();
        private readonly LibVIAPILight m_Vi = new LibVIAPILight();
        /// <summary>
        /// Jobs waiting to run, in the order the rows and their pieces were given.
        /// </summary>
        private readonly Queue<Job> m_Jobs = new Queue<Job>();
        /// <summary>
        /// The job now running; null when no download is under way, which Cancel and JobEnd both
        /// check.
        /// </summary>
        private Job m_Current;
        /// <summary>
        /// Set by Cancel and read by Next and JobEnd; it is cleared only at the next Start.
        /// </summary>
        private volatile bool m_Cancel;
        /// <summary>
        /// Set by an ipropsapi error and read when that driver's transfer-end status arrives; reset
        /// for every job in Next.
        /// </summary>
        private bool m_Failed;
        /// <summary>
        /// Counts for the final message; a row whose camera has no recorder adds one to m_NG
        /// without making any job.
        /// </summary>
        private int m_OK;
        private int m_NG;
        #endregion

        #region プロパティ・イベント
        /// <summary>ダウンロード状態が変わった（sender は bool: true=ダウンロード中）</summary>
        public event EventHandler onChangeDownloadStatus;

        /// <summary>ダウンロードの知らせ（sender はメッセージ文字列）</summary>
        public event EventHandler onFtpMassegeNotify;

        /// <summary>ファイル1つの長さ（分）</summary>
        public int DivTime { get; set; } = 30;

        /// <summary>冗長化録画装置の切替履歴（RecType, StartTime, EndTime（UTC yyyyMMddHHmmss）, Main/Backup の IPA, Port, Username, Password）</summary>
        public DataTable RecorderHistory { get; set; }

        /// <summary>ASR500 のカメラID表（Chnl, IPA, ASR500CamID）</summary>
        public DataTable ASR500CamID { get; set; }

        /// <summary>VI-SVR のカメラID表（Chnl, IPA, VISVRCamID）</summary>
        public DataTable VISVRCamID { get; set; }

        /// <summary>ダウンロード中か</summary>
        public bool IsDownloading { get; private set; }
        #endregion

        /// <summary>
        /// コンストラクタ（各ドライバの終了・エラー通知を受ける）
        /// </summary>
        public ResultDownload()
        {
            // Handlers are attached once here; the Enable flags below turn the drivers'
            // notifications on, and Unload turns them off again.
            m_Ps.OnError += new EventHandler<OnErrorArgs>(m_Ps_OnError);
            m_Ps.OnFtpStatusCB += new EventHandler<OnStatus3Args>(m_Ps_OnFtpStatusCB);
            m_Ev.evDownloadStatus += new EventHandler<Lib.EvApi.DownloadStatus>(m_Ev_evDownloadStatus);
            m_Ev.evError += new EventHandler<Lib.EvApi.ErrorArgs>(m_Ev_evError);
            m_Vi.evDownloadStatus += new EventHandler<Lib.VIApi.DownloadStatus>(m_Vi_evDownloadStatus);
            m_Vi.evError += new EventHandler<Lib.VIApi.ErrorArgs>(m_Vi_evError);
            m_Ps.OnErrorEnable = m_Ps.OnFtpStatusCBEnable = 1;
            m_Ev.DownloadStatusEnable = m_Ev.ErrorEnable = 1;
            m_Vi.DownloadStatusEnable = m_Vi.ErrorEnable = 1;
        }

        #region メソッド
        /// <summary>
        /// ダウンロードを始める
        /// </summary>
        /// <param name="rows">録画検索結果の行（カメラID, 開始日時, 終了日時）</param>
        /// <param name="folder">保存先フォルダ</param>
        public void Start(IEnumerable<string[]> rows, string folder)
        {
            // A second Start while a run is going is ignored, so the running download keeps its
            // queue and counters.
            if (IsDownloading)
            {
                return;
            }
            // Jobs and counters from the previous run are dropped before the new rows are read.
            m_Jobs.Clear();
            m_OK = m_NG = 0;
            m_Cancel = false;
            foreach (string[] row in rows)
            {
                clsRecorder rec;
                // Both times must be in RESULT_TIME; ParseExact throws on any other text, and this
                // happens before IsDownloading is set.
                DateTime start = DateTime.ParseExact(row[1], ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture);
                DateTime end = DateTime.ParseExact(row[2], ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture);
                // A camera that is not in Recorders fails as a whole row: one NG and no jobs.
                if (!Recorders.TryGetValue(row[0], out rec))
                {
                    m_NG++;
                    continue;
                }
                // DivTime 分ごとに分け、最後のファイルが余りを持つ（10:00-10:12、5分 → 10:00, 10:05, 10:10）
                for (DateTime from = start; from < end; from = from.AddMinutes(DivTime))
                {
                    // to is capped at end, so only the last piece can be shorter; when start is
                    // not before end no piece is made, and each step moves from forward only while
                    // DivTime is positive.
                    DateTime to = from.AddMinutes(DivTime) < end ? from.AddMinutes(DivTime) : end;
                    // The name joins the camera ID and the piece's start time, so the pieces of
                    // one row get distinct names; no extension is given here, which is why
                    // DeleteFiles matches any.
                    m_Jobs.Enqueue(new Job
                    {
                        Recorder = rec,
                        Start = from,
                        End = to,
                        Path = Path.Combine(folder, row[0] + "_" + from.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)),
                    });
                }
            }
            // Set before Next so the guard above holds for the whole run; if no job was queued,
            // Next ends the run at once and reports the counts.
            IsDownloading = true;
            if (onChangeDownloadStatus != null)
            {
                onChangeDownloadStatus(true, EventArgs.Empty);
            }
            if (onFtpMassegeNotify != null)
            {
                onFtpMassegeNotify("Download started.", EventArgs.Empty);
            }
            Next();
        }

        /// <summary>
        /// ダウンロードをやめる（実行中のファイルの終了を待って終わる）
        /// </summary>
        public void Cancel()
        {
            // With no file running there is nothing to wait for, so the flag is not set.
            if (m_Current == null)
            {
                return;
            }
            m_Cancel = true;
            // All three drivers are told to stop because the running job's driver is not recorded;
            // the end or error that driver then reports reaches JobEnd, which deletes the partial
            // file and lets Next stop.
            m_Ps.FtpCancel();
            m_Ev.CancelDownload();
            m_Vi.CancelDownload();
        }

        /// <summary>
        /// ドライバを手放す（実行中のダウンロードはやめ、以後の通知を受けない）
        /// </summary>
        public void Unload()
        {
            // Any running file is cancelled first; turning the notifications off afterwards means
            // its end report no longer reaches JobEnd.
            Cancel();
            m_Ps.OnErrorEnable = m_Ps.OnFtpStatusCBEnable = 0;
            m_Ev.DownloadStatusEnable = m_Ev.ErrorEnable = 0;
            m_Vi.DownloadStatusEnable = m_Vi.ErrorEnable = 0;
            m_Ps.Close();
            m_Ev.Close();
            m_Vi.Close();
        }

        /// <summary>
        /// 次のファイルを始める（始められないファイルは失敗に数える）。無ければ終わる
        /// </summary>
        private void Next()
        {
            // A job whose Begin fails is counted as NG and the loop moves on at once, so a run
            // with no reachable recorder ends without waiting for any event.
            while (!m_Cancel && m_Jobs.Count > 0)
            {
                m_Current = m_Jobs.Dequeue();
                m_Failed = false;
                // 0 means the driver has started; the method returns, and the driver's end or
                // error event continues the run through JobEnd.
                if (Begin(m_Current) == 0)
                {
                    return;
                }
                m_log.OutputLog("[ERROR]ResultDownload cannot start " + m_Current.Path + " from " + m_Current.Recorder.IPAddr, LogLevel.ERROR);
                m_NG++;
            }
            // Reached when the queue is empty or after a cancel; clearing the queue drops the
            // pieces a cancel left unstarted.
            m_Current = null;
            m_Jobs.Clear();
            IsDownloading = false;
            if (onChangeDownloadStatus != null)
            {
                onChangeDownloadStatus(false, EventArgs.Empty);
            }
            if (onFtpMassegeNotify != null)
            {
                // After a cancel no counts are shown, since the cancelled file and the unstarted
                // pieces were never counted.
                onFtpMassegeNotify(m_Cancel ? "Download canceled." : "Download finished (OK: " + m_OK + ", NG: " + m_NG + ").", EventArgs.Empty);
            }
        }

        /// <summary>
        /// ipropsapi のエラー（エラーの後にも転送終了を知らせる）
        /// </summary>
        private void m_Ps_OnError(object sender, OnErrorArgs e)
        {
            m_log.OutputLog("[ERROR]ResultDownload ipropsapi " + e.errorCode + " " + e.description, LogLevel.ERROR);
            // Only marks the job; it ends on the transfer-end status that follows, where this flag
            // turns the result into NG.
            m_Failed = true;
        }

        /// <summary>
        /// ipropsapi の転送状態（転送終了でファイルが終わる）
        /// </summary>
        private void m_Ps_OnFtpStatusCB(object sender, OnStatus3Args e)
        {
            // Other status values are ignored; only the end status closes the file.
            if (e.status == STATUS_END)
            {
                JobEnd(!m_Failed);
            }
        }

        /// <summary>
        /// EvApi の転送状態（転送終了でファイルが終わる）
        /// </summary>
        private void m_Ev_evDownloadStatus(object sender, Lib.EvApi.DownloadStatus e)
        {
            if (e.Status == STATUS_END)
            {
                // A transfer end always counts as success here, because EvApi failures come
                // through evError instead.
                JobEnd(true);
            }
        }

        /// <summary>
        /// EvApi のエラー（ファイルは失敗で終わる）
        /// </summary>
        private void m_Ev_evError(object sender, Lib.EvApi.ErrorArgs e)
        {
            m_log.OutputLog("[ERROR]ResultDownload EvApi " + e.ErrorCode + " " + e.Description, LogLevel.ERROR);
            JobEnd(false);
        }

        /// <summary>
        /// VIApi の転送状態（転送終了でファイルが終わる）
        /// </summary>
        private void m_Vi_evDownloadStatus(object sender, Lib.VIApi.DownloadStatus e)
        {
            if (e.Status == STATUS_END)
            {
                JobEnd(true);
            }
        }

        /// <summary>
        /// VIApi のエラー（ファイルは失敗で終わる）
        /// </summary>
        private void m_Vi_evError(object sender, Lib.VIApi.ErrorArgs e)
        {
            m_log.OutputLog("[ERROR]ResultDownload VIApi " + e.ErrorCode + " " + e.Description, LogLevel.ERROR);
            // As with EvApi, the error itself ends the file as a failure.
            JobEnd(false);
        }

        /// <summary>
        /// ファイルが終わった（成功・失敗を数えて次へ）。やめたファイルは途中までなので、そのファイル（拡張子は問わない）を消し、数えない
        /// </summary>
        private void JobEnd(bool ok)
        {
            // Guards against a report that arrives when no job is running, for example after the
            // run has ended.
            if (m_Current == null)
            {
                return;
            }
            // All drivers are closed after every file so that the next Begin opens its driver
            // afresh with that job's recorder settings.
            m_Ps.Close();
            m_Ev.Close();
            m_Vi.Close();
            if (m_Cancel)
            {
                // On cancel the partial file is removed and counted neither as OK nor as NG.
                DeleteFiles(m_Current.Path);
            }
            else if (ok)
            {
                m_OK++;
            }
            else
            {
                m_NG++;
            }
            // Next sees m_Cancel and ends the run, or else starts the following job.
            Next();
        }

        /// <summary>
        /// 1ファイルのダウンロードを録画していた録画装置（RecorderAt）から始める
        /// </summary>
        /// <returns>0=開始、他=始められない</returns>
        private int Begin(Job job)
        {
            // The recorder is chosen by the job's start time, but the search recorder's address is
            // passed for the camera ID tables, which BeginFile looks up by that address.
            return BeginFile(m_Ps, m_Ev, m_Vi, RecorderAt(job.Recorder, job.Start), job.Recorder.IPAddr, ASR500CamID, VISVRCamID, job.Start, job.End, DATA_VIDEO, job.Path);
        }

        /// <summary>
        /// 録画装置 rec からファイル1つのダウンロードを始める（右パネルのダウンロードも使う）。検索に使った録画装置の
        /// アドレスと rec のチャネルが ASR500 / VI-SVR のカメラID表にあればそれぞれのドライバ、無ければ ipropsapi の FTP で
        /// </summary>
        /// <param name="searchedIPA">検索に使った録画装置のアドレス（カメラID表を引く）</param>
        /// <param name="dataType">0:映像のみ 1:音声付き</param>
        /// <returns>0=開始、他=始められない</returns>
        internal static int BeginFile(UserPsapi ps, UserEvAPI ev, LibVIAPILight vi, clsRecorder rec, string searchedIPA,
                                      DataTable asr500CamID, DataTable visvrCamID, DateTime from, DateTime to, int dataType, string path)
        {
            int ret;
            // Both times are sent to the drivers in RESULT_TIME with invariant digits.
            string start = from.ToString(ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture);
            string end = to.ToString(ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture);
            // An empty result means the channel is not in that table; when it is in both, the
            // ASR500 path wins because it is tried first.
            string asr500 = XMLServerInfo.getASR500CameraID((short)rec.ChNo, searchedIPA, asr500CamID);
            string visvr = XMLServerInfo.getVISVRCameraID((short)rec.ChNo, searchedIPA, visvrCamID);
            if (asr500.Length > 0)
            {
                ev.IPAddr = rec.IPAddr;
                ev.Port = (ushort)rec.PortNo;
                ev.UserName = rec.UserName;
                ev.Password = rec.PassWD;
                ret = ev.Open();
                // The table's camera ID is turned into the driver's index before the download; a
                // nonzero Open code is returned unchanged.
                return (ret != 0) ? ret : ev.Download((uint)ev.CameraID2Index(uint.Parse(asr500)), start, end, EV_DEVTYPE, path, dataType);
            }
            if (visvr.Length > 0)
            {
                vi.IPAddr = rec.IPAddr;
                vi.Port = (ushort)rec.PortNo;
                vi.UserName = rec.UserName;
                vi.Password = rec.PassWD;
                ret = vi.Open();
                return (ret != 0) ? ret : vi.Download(uint.Parse(visvr), start, end, VIAPI_DEVTYPE_VISVR, path, dataType);
            }
            // The recorder's port goes to HttpPort, while FTP always uses port 21.
            ps.IPAddr = rec.IPAddr;
            ps.HttpPort = rec.PortNo;
            ps.FtpPort = FTP_PORT;
            // Model の機種名の番号からドライバの機種コードへ（1,2:HD7/HD6→4 3:HD3→0 6:NX4→6 他→1）
            int model = Array.FindLastIndex(RecorderDevType, name => rec.Model != null && rec.Model.Contains(name));
            ps.DeviceType = (model == 1 || model == 2) ? 4 : model == 3 ? 0 : model == 6 ? 6 : 1;
            ps.UserName = rec.UserName;
            ps.Password = rec.PassWD;
            ret = ps.Open();
            // The recorder's channel number selects the recording; if Open fails, its error code
            // is returned and no transfer starts.
            return (ret != 0) ? ret : ps.FtpGet(rec.ChNo, start, end, dataType, int.MaxValue, path, 1);
        }

        /// <summary>
        /// 途中で止めたファイル（拡張子なしの保存先 path の path.*）を消す（右パネルのダウンロードも使う）
        /// </summary>
        internal static void DeleteFiles(string path)
        {
            // Deletes every file in the target folder named as the path plus any extension, e.g.
            // path D\cam_T removes cam_T.a and cam_T.b; Directory.GetFiles throws if the folder
            // does not exist.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + ".*"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// その時刻に録画していた録画装置。切替履歴で主か予備のアドレスとポートが合い、期間がその時刻を
        /// 含む最初の行が決める（RecType 0=主、他=予備）。無ければ検索に使った録画装置
        /// </summary>
        private clsRecorder RecorderAt(clsRecorder rec, DateTime time)
        {
            // Without a history table the search recorder is used as it is.
            if (RecorderHistory == null)
            {
                return rec;
            }
            // The time becomes a UTC yyyyMMddHHmmss number whose digits run from year down to
            // second, so plain number comparison with StartTime and EndTime follows time order;
            // both ends are inclusive.
            long utc = long.Parse(time.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            foreach (DataRow row in RecorderHistory.Rows)
            {
                // A row matches when either its main or its backup address and port equal the
                // search recorder's, whichever role that recorder had.
                bool isMain = (string)row["MainIPA"] == rec.IPAddr && Convert.ToInt32(row["MainPort"]) == rec.PortNo;
                bool isBackup = (string)row["BackupIPA"] == rec.IPAddr && Convert.ToInt32(row["BackupPort"]) == rec.PortNo;
                if ((isMain || isBackup) && Convert.ToInt64(row["StartTime"]) <= utc && utc <= Convert.ToInt64(row["EndTime"]))
                {
                    // RecType picks the side that was recording; the first matching row wins even
                    // if later rows also cover the time.
                    string side = Convert.ToInt32(row["RecType"]) == 0 ? "Main" : "Backup";
                    // A new object is returned, so the entry in Recorders is left unchanged;
                    // channel, type and model come from the search recorder, and the address and
                    // credentials come from the history row.
                    return new clsRecorder
                    {
                        ChNo = rec.ChNo,
                        DeviceType = rec.DeviceType,
                        Model = rec.Model,
                        IPAddr = (string)row[side + "IPA"],
                        PortNo = Convert.ToInt32(row[side + "Port"]),
                        UserName = (string)row[side + "Username"],
                        PassWD = (string)row[side + "Password"],
                    };
                }
            }
            return rec;
        }
        #endregion
    }
}
