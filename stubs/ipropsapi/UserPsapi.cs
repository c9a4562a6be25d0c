// Stand-in: the ipropsapi recorder SDK's download driver (RT4/HD7/HD6/HD3/NX4 recorders, HTTP + FTP).
// It talks to the stand-in recorder of StandInRecorder.cs instead of a real recorder.
using System;
using System.Globalization;
using ASM970.Lib.RecorderStandIn;

namespace ASM970.Lib.ipropsapi
{
    /// <summary>
    /// エラー通知の引数
    /// </summary>
    public class OnErrorArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="description">内容</param>
        public OnErrorArgs(int errorCode, string description)
        {
            this.errorCode = errorCode;
            this.description = description;
        }

        /// <summary>エラーコード</summary>
        public int errorCode { get; private set; }

        /// <summary>内容</summary>
        public string description { get; private set; }
    }

    /// <summary>
    /// FTP状態通知の引数
    /// </summary>
    public class OnStatus3Args : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="status">状態（0=転送終了）</param>
        public OnStatus3Args(int status)
        {
            this.status = status;
        }

        /// <summary>状態（0=転送終了）</summary>
        public int status { get; private set; }
    }

    /// <summary>
    /// レコーダーからのダウンロード（FTP）
    /// </summary>
    public class UserPsapi
    {
        #region 定数
        /// <summary>レコーダーにつながっていない</summary>
        private const int ERR_NOT_CONNECTED = -1;
        /// <summary>状態: 転送終了</summary>
        private const int STATUS_END = 0;
        /// <summary>HD3 の機種コード（録画ファイルは .h3r / .h3a、他は .n3r / .n3a）</summary>
        private const int DEVICE_TYPE_HD3 = 0;
        /// <summary>データ種別: 映像＋音声</summary>
        private const int DATA_TYPE_VIDEO_AUDIO = 1;
        #endregion

        #region メンバ
        private bool m_Opened;
        private volatile bool m_Cancel;
        #endregion

        #region プロパティ・イベント
        /// <summary>レコーダーのIPアドレス</summary>
        public string IPAddr { get; set; }
        /// <summary>HTTPポート</summary>
        public int HttpPort { get; set; }
        /// <summary>FTPポート</summary>
        public int FtpPort { get; set; }
        /// <summary>機種コード</summary>
        public int DeviceType { get; set; }
        /// <summary>ユーザー名</summary>
        public string UserName { get; set; }
        /// <summary>パスワード</summary>
        public string Password { get; set; }
        /// <summary>HTTPタイムアウト（秒）</summary>
        public int HttpTimeout { get; set; }
        /// <summary>OnError を通知するか（0=しない）</summary>
        public int OnErrorEnable { get; set; }
        /// <summary>OnFtpStatusCB を通知するか（0=しない）</summary>
        public int OnFtpStatusCBEnable { get; set; }

        /// <summary>エラー通知（転送の失敗。その後に転送終了も通知する）</summary>
        public event EventHandler<OnErrorArgs> OnError;
        /// <summary>FTP状態通知（転送ごとに、終わったとき status=0 を1回）</summary>
        public event EventHandler<OnStatus3Args> OnFtpStatusCB;

        /// <summary>
        /// レコーダーのタイムゾーン情報（1行目の先頭が UTC からの分。代役レコーダーはこの機械の標準時で、サマータイム期間の行は無い）
        /// </summary>
        public string GetDevTimeZone
        {
            get { return ((int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes).ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>レコーダーの現在情報（0=正常）</summary>
        public int GetDevCurrentInfo
        {
            get { return 0; }
        }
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
        /// 接続を閉じる
        /// </summary>
        public void Close()
        {
            m_Opened = false;
        }

        /// <summary>
        /// レコーダーの情報文字列を取得する（"S_TIME" はサマータイム状態。代役レコーダーは 0=サマータイム無し）
        /// </summary>
        /// <param name="key">情報の名前</param>
        /// <returns>情報（知らない名前は空文字）</returns>
        public string GetInfoString(string key)
        {
            return key == "S_TIME" ? "0" : string.Empty;
        }
        #endregion

        #region ダウンロード
        /// <summary>
        /// 区間の録画を保存先（拡張子なし）にダウンロードする。結果は OnFtpStatusCB（と失敗時は OnError）で通知する
        /// </summary>
        /// <param name="cameraChnl">カメラチャネル（1から）</param>
        /// <param name="startTime">開始日時（レコーダー時刻）</param>
        /// <param name="endTime">終了日時（レコーダー時刻）</param>
        /// <param name="dataType">データ種別（1=映像＋音声）</param>
        /// <param name="eventType">イベント種別</param>
        /// <param name="path">保存先（拡張子なし）</param>
        /// <param name="synchroStatus">同期状態</param>
        /// <returns>0=開始、負=レコーダーにつながっていない</returns>
        public int FtpGet(int cameraChnl, string startTime, string endTime, int dataType, int eventType, string path, int synchroStatus)
        {
            if (!m_Opened)
            {
                return ERR_NOT_CONNECTED;
            }
            string ext = (DeviceType == DEVICE_TYPE_HD3) ? ".h3" : ".n3";
            string camera = "CH" + cameraChnl.ToString(CultureInfo.InvariantCulture);
            m_Cancel = false;
            StandInRecorder.Run(delegate
            {
                StandInRecorder.WriteSpan(path + ext + "r", startTime, endTime, camera, () => m_Cancel);
                if (dataType == DATA_TYPE_VIDEO_AUDIO)
                {
                    StandInRecorder.WriteSpan(path + ext + "a", startTime, endTime, camera + " audio", () => m_Cancel);
                }
            },
            delegate(Exception error)
            {
                if (error != null && OnErrorEnable != 0 && OnError != null)
                {
                    OnError(this, new OnErrorArgs(error.HResult, error.Message));
                }
                if (OnFtpStatusCBEnable != 0 && OnFtpStatusCB != null)
                {
                    OnFtpStatusCB(this, new OnStatus3Args(STATUS_END));
                }
            });
            return 0;
        }

        /// <summary>
        /// 転送をキャンセルする（転送終了は OnFtpStatusCB で通知される）
        /// </summary>
        /// <returns>0</returns>
        public int FtpCancel()
        {
            m_Cancel = true;
            return 0;
        }
        #endregion
    }
}
