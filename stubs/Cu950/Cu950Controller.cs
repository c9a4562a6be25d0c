// Stand-in for the CU950 operator keyboard and its driver. There is no keyboard here: the stand-in
// keeps what the program tells it (settings, the controller server's status, alarms and errors) and
// raises its key and joystick events only when its caller feeds it a key or a stick move.

using System;
using System.Collections.Generic;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950 キーボードの制御
    /// </summary>
    public class Cu950Controller
    {
        #region 定数
        /// <summary>通知種別：カメラ選択</summary>
        private const int ST_CAMERA_SELECT = 0x06;
        /// <summary>通知種別：モニター選択</summary>
        private const int ST_MONITOR_SELECT = 0x0C;
        /// <summary>通知種別：録画機選択</summary>
        private const int ST_DVR_SELECT = 0x22;
        #endregion

        #region フィールド
        /// <summary>開始中</summary>
        private bool m_Started;
        /// <summary>最後に選ばれたものの通知種別（0 はまだ無い）</summary>
        private int m_SelectType;
        /// <summary>最後の制御PC ステータス</summary>
        private Cu950MpuStatus m_MpuStatus;
        /// <summary>最後の制御PC エラー</summary>
        private Cu950MpuError m_MpuError;
        /// <summary>アラーム ID ごとの状態</summary>
        private readonly Dictionary<int, short> m_Alarms = new Dictionary<int, short>();
        #endregion

        #region イベント
        /// <summary>エラー</summary>
        public event EventHandler<Cu950ErrorEventArgs> Error;
        /// <summary>ジョイスティック操作</summary>
        public event EventHandler<Cu950JoystickEventArgs> JoystickMove;
        /// <summary>キー押下</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyDownEX;
        /// <summary>キー入力</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyPressEX;
        /// <summary>キー解放</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyUpEX;
        #endregion

        #region 設定
        /// <summary>自ユニット ID</summary>
        public int localUnitID { get; set; }
        /// <summary>グローバル番号を使う</summary>
        public bool IsGlobal { get; set; }
        /// <summary>コントローラー ID</summary>
        public int MyControllerID { get; set; }
        /// <summary>制御PC のバージョン</summary>
        public string ASC970Version { get; set; }
        #endregion

        #region 状態（制御PC の通知から）
        /// <summary>最後に選ばれたのはモニター</summary>
        public bool IsSelectMonitor
        {
            get { return m_SelectType == ST_MONITOR_SELECT; }
        }

        /// <summary>最後に選ばれたのはカメラ</summary>
        public bool IsSelectCamera
        {
            get { return m_SelectType == ST_CAMERA_SELECT; }
        }

        /// <summary>最後に選ばれたのは録画機</summary>
        public bool IsSelectDvr
        {
            get { return m_SelectType == ST_DVR_SELECT; }
        }

        /// <summary>最後に選ばれたモニター・カメラ・録画機の ID</summary>
        public int CurrentSelID { get; private set; }

        /// <summary>最後に押されたキーとともに入力された番号（モニター・カメラ番号など）</summary>
        public int KeyNumber { get; private set; }

        /// <summary>録画機が再生中</summary>
        public bool IsDvrPlay
        {
            get { return m_MpuStatus != null && m_MpuStatus.DVRPlayStatus != 0; }
        }

        /// <summary>実行中のツアーの種別（制御PC のツアーシーケンス状態）</summary>
        public int CurTourType
        {
            get { return m_MpuStatus == null ? 0 : m_MpuStatus.TourSequenceState; }
        }
        #endregion

        #region 開始・停止
        /// <summary>
        /// キーボードの受付を開始する
        /// </summary>
        public void Start()
        {
            m_Started = true;
        }

        /// <summary>
        /// キーボードの受付を停止する
        /// </summary>
        public void Stop()
        {
            m_Started = false;
        }
        #endregion

        #region 制御PC からの情報
        /// <summary>
        /// 制御PC のステータスを受け取る。モニター・カメラ・録画機の選択は「最後に選ばれたもの」になる。
        /// </summary>
        public void RecvMpuStatus(Cu950MpuStatus info)
        {
            m_MpuStatus = info;
            switch (info.RequestType)
            {
                case ST_MONITOR_SELECT:
                    CurrentSelID = info.MonitorID;
                    break;
                case ST_CAMERA_SELECT:
                    CurrentSelID = info.CameraID;
                    break;
                case ST_DVR_SELECT:
                    CurrentSelID = info.DVRID;
                    break;
                default:
                    return;
            }
            m_SelectType = info.RequestType;
        }

        /// <summary>
        /// 制御PC のエラーを受け取る
        /// </summary>
        public void RecvMpuError(Cu950MpuError info)
        {
            m_MpuError = info;
        }

        /// <summary>
        /// 制御PC のアラーム状態を受け取る
        /// </summary>
        public void RecvMpuAlarm(int RequestID, int[] AlarmID, short[] AlarmState)
        {
            for (int i = 0; i < AlarmID.Length && i < AlarmState.Length; i++)
            {
                m_Alarms[AlarmID[i]] = AlarmState[i];
            }
        }
        #endregion

        #region 入力（キーボードの代わりに呼び出し元が与える）
        /// <summary>
        /// キーを1回押して離す。KeyDownEX、KeyPressEX、KeyUpEX の順に起こす。
        /// 停止中はエラーイベントを起こす。
        /// </summary>
        public void FeedKey(Cu950KeyEventArgs e)
        {
            if (!CheckStarted())
            {
                return;
            }
            KeyNumber = e.Number;
            Raise(KeyDownEX, e);
            Raise(KeyPressEX, e);
            Raise(KeyUpEX, e);
        }

        /// <summary>
        /// ジョイスティックを動かす。停止中はエラーイベントを起こす。
        /// </summary>
        public void FeedJoystick(Cu950JoystickEventArgs e)
        {
            if (!CheckStarted())
            {
                return;
            }
            Raise(JoystickMove, e);
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// 開始中か。停止中ならエラーイベントを起こす。
        /// </summary>
        private bool CheckStarted()
        {
            if (!m_Started)
            {
                Raise(Error, new Cu950ErrorEventArgs("CU950 is not started"));
            }
            return m_Started;
        }

        /// <summary>
        /// イベントを起こす
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
