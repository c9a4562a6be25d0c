// Stand-in: the VIApi recorder SDK (the fire-alarm download's VISVR recorders). It talks to the
// stand-in recorder of ../ipropsapi/StandInRecorder.cs instead of a real recorder.
using System;
using System.Globalization;
using ASM970.Lib.RecorderStandIn;

namespace ASM970.Lib.VIApi
{
    /// <summary>
    /// ダウンロード状態通知の引数
    /// </summary>
    public class DownloadStatus : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="status">状態（0=ダウンロード終了）</param>
        public DownloadStatus(int status)
        {
            Status = status;
        }

        /// <summary>状態（0=ダウンロード終了）</summary>
        public int Status { get; private set; }
    }

    /// <summary>
    /// エラー通知の引数
    /// </summary>
    public class ErrorArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="description">内容</param>
        public ErrorArgs(int errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }

        /// <summary>エラーコード</summary>
        public int ErrorCode { get; private set; }

        /// <summary>内容</summary>
        public string Description { get; private set; }
    }

    /// <summary>
    /// VISVR レコーダーへの接続
    /// </summary>
    public class LibVIAPILight
    {
        #region 定数
        /// <summary>レコーダーにつながっていない</summary>
        private const int ERR_NOT_CONNECTED = -1;
        /// <summary>状態: ダウンロード終了</summary>
        private const int STATUS_END = 0;
        #endregion

        #region メンバ
        private bool m_Opened;
        private volatile bool m_Cancel;
        #endregion

        #region プロパティ・イベント
        /// <summary>レコーダーのIPアドレス</summary>
        public string IPAddr { get; set; }
        /// <summary>ポート</summary>
        public ushort Port { get; set; }
        /// <summary>ユーザー名</summary>
        public string UserName { get; set; }
        /// <summary>パスワード</summary>
        public string Password { get; set; }
        /// <summary>HTTPタイムアウト（秒）</summary>
        public int HttpTimeout { get; set; }
        /// <summary>検索結果のフィルタ間隔（秒）</summary>
        public int SearchResultFilterEndTime { get; set; }
        /// <summary>evDownloadStatus を通知するか（0=しない）</summary>
        public int DownloadStatusEnable { get; set; }
        /// <summary>evError を通知するか（0=しない）</summary>
        public int ErrorEnable { get; set; }

        /// <summary>ダウンロード状態通知（ダウンロードごとに、終わったとき Status=0 を1回）</summary>
        public event EventHandler<DownloadStatus> evDownloadStatus;
        /// <summary>エラー通知（ダウンロードの失敗。そのダウンロードの終了は通知しない）</summary>
        public event EventHandler<ErrorArgs> evError;
        #endregion

        #region 接続
        /// <summary>
        /// レコーダーに接続する
        /// </summary>
        /// <returns>0=成功、負=レコーダーが無い</returns>
        public int Open()
        {
            m_Opened = StandInRecorder.IsKnown(IPAddr);
            return m_Opened ? 0 : ERR_NOT_CONNECTED;
        }

        /// <summary>
        /// 接続しているか
        /// </summary>
        /// <returns>接続中なら true</returns>
        public bool IsOpened()
        {
            return m_Opened;
        }

        /// <summary>
        /// 接続を閉じる
        /// </summary>
        public void Close()
        {
            m_Opened = false;
        }
        #endregion

        #region ダウンロード
        /// <summary>
        /// 区間の録画を保存先（拡張子なし）に .avi でダウンロードする。結果は evDownloadStatus か evError で通知する
        /// </summary>
        /// <param name="camChnl">カメラID</param>
        /// <param name="startTime">開始日時（レコーダー時刻）</param>
        /// <param name="endTime">終了日時（レコーダー時刻）</param>
        /// <param name="devType">機種コード</param>
        /// <param name="path">保存先（拡張子なし）</param>
        /// <param name="dataType">データ種別（1=映像＋音声。.avi にまとめて入る）</param>
        /// <returns>0=開始、負=レコーダーにつながっていない</returns>
        public int Download(uint camChnl, string startTime, string endTime, uint devType, string path, int dataType)
        {
            if (!m_Opened)
            {
                return ERR_NOT_CONNECTED;
            }
            string camera = "CAM" + camChnl.ToString(CultureInfo.InvariantCulture);
            m_Cancel = false;
            StandInRecorder.Run(delegate
            {
                StandInRecorder.WriteSpan(path + ".avi", startTime, endTime, camera, () => m_Cancel);
            },
            delegate(Exception error)
            {
                if (error != null)
                {
                    if (ErrorEnable != 0 && evError != null)
                    {
                        evError(this, new ErrorArgs(error.HResult, error.Message));
                    }
                }
                else if (DownloadStatusEnable != 0 && evDownloadStatus != null)
                {
                    evDownloadStatus(this, new DownloadStatus(STATUS_END));
                }
            });
            return 0;
        }

        /// <summary>
        /// ダウンロードをキャンセルする（終了は evDownloadStatus で通知される）
        /// </summary>
        public void CancelDownload()
        {
            m_Cancel = true;
        }
        #endregion
    }
}
