// Stand-in for the CU950 operator keyboard and its driver: the controller server's status and errors
// that the program passes on to the keyboard.

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// キーボードへ渡す制御PC のエラー
    /// </summary>
    public class Cu950MpuError
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="requestID">リクエスト ID</param>
        /// <param name="requestType">リクエスト種別</param>
        public Cu950MpuError(int errorCode, int requestID, int requestType)
        {
            ErrorCode = errorCode;
            RequestID = requestID;
            RequestType = requestType;
        }

        /// <summary>エラーコード</summary>
        public int ErrorCode { get; private set; }
        /// <summary>リクエスト ID</summary>
        public int RequestID { get; private set; }
        /// <summary>リクエスト種別</summary>
        public int RequestType { get; private set; }
    }

    /// <summary>
    /// キーボードへ渡す制御PC のステータス（制御PC の通知の写し）
    /// </summary>
    public class Cu950MpuStatus
    {
        #region 通知
        /// <summary>通知の種別（0x0C モニター、0x06 カメラ、0x22 録画機、…）</summary>
        public int RequestType { get; set; }
        /// <summary>リクエスト ID</summary>
        public int RequestID { get; set; }
        /// <summary>サービス種別</summary>
        public short ServiceType { get; set; }
        #endregion

        #region 操作者・エリア
        /// <summary>操作者 ID</summary>
        public int OperatorID { get; set; }
        /// <summary>操作者レベル</summary>
        public short OperatorLevel { get; set; }
        /// <summary>操作者状態</summary>
        public short OperatorState { get; set; }
        /// <summary>エリア番号</summary>
        public short AreaNumber { get; set; }
        /// <summary>ユニット ID</summary>
        public short UnitID { get; set; }
        #endregion

        #region モニター
        /// <summary>モニター ID</summary>
        public short MonitorID { get; set; }
        /// <summary>モニター状態</summary>
        public short MonitorState { get; set; }
        /// <summary>モニターロック状態</summary>
        public short MonLockState { get; set; }
        /// <summary>OSD カメラタイトル表示</summary>
        public bool OSDCamera { get; set; }
        /// <summary>OSD 日時表示</summary>
        public bool OSDDateTime { get; set; }
        /// <summary>OSD 文字情報表示</summary>
        public bool OSDGeneral { get; set; }
        /// <summary>OSD モニター番号表示</summary>
        public bool OSDMonitor { get; set; }
        #endregion

        #region カメラ
        /// <summary>カメラのユニット ID</summary>
        public short CameraUnitID { get; set; }
        /// <summary>カメラ ID</summary>
        public int CameraID { get; set; }
        /// <summary>カメラ種別</summary>
        public short CameraType { get; set; }
        /// <summary>カメラ接続状態</summary>
        public short CamConnectState { get; set; }
        /// <summary>カメラメニュー状態</summary>
        public short CamMenuState { get; set; }
        /// <summary>補助出力1の状態</summary>
        public short Aux1State { get; set; }
        /// <summary>補助出力2の状態</summary>
        public short Aux2State { get; set; }
        /// <summary>デフロスター状態</summary>
        public short DefrosterState { get; set; }
        /// <summary>ワイパー状態</summary>
        public short WiperState { get; set; }
        #endregion

        #region 録画機
        /// <summary>録画機のユニット ID</summary>
        public short DVRUnitID { get; set; }
        /// <summary>録画機 ID</summary>
        public int DVRID { get; set; }
        /// <summary>録画機接続状態</summary>
        public short DVRConnectState { get; set; }
        /// <summary>録画機登録状態</summary>
        public short DVRListedState { get; set; }
        /// <summary>再生状態</summary>
        public short DVRPlayStatus { get; set; }
        /// <summary>録画状態</summary>
        public short DVRRecordState { get; set; }
        /// <summary>検索状態</summary>
        public short DVRSearchStatus { get; set; }
        /// <summary>設定メニュー状態</summary>
        public short DVRSetupState { get; set; }
        /// <summary>録画機アラーム状態</summary>
        public short DVRAlarmStatus { get; set; }
        /// <summary>NDR フラグ</summary>
        public short NDRFlag { get; set; }
        #endregion

        #region アラーム
        /// <summary>アラーム ID</summary>
        public int AlarmID { get; set; }
        /// <summary>実行中アラームの状態</summary>
        public short ActiveAlarmState { get; set; }
        /// <summary>アラーム動作 ID</summary>
        public int AlmActionID { get; set; }
        /// <summary>アラーム接続状態</summary>
        public short AlmConnectState { get; set; }
        /// <summary>アラーム制御状態</summary>
        public short AlmControlState { get; set; }
        /// <summary>アラームトリガー状態</summary>
        public short AlmTriggerState { get; set; }
        #endregion

        #region シーケンス
        /// <summary>ツアーシーケンスのエリア</summary>
        public short TourSequenceArea { get; set; }
        /// <summary>ツアーシーケンスのユニット ID</summary>
        public short TourSeqUnitID { get; set; }
        /// <summary>ツアーシーケンス ID</summary>
        public int TourSequenceID { get; set; }
        /// <summary>ツアーシーケンス状態</summary>
        public short TourSequenceState { get; set; }
        /// <summary>グループシーケンス ID</summary>
        public int GroupSequenceID { get; set; }
        /// <summary>グループシーケンス状態</summary>
        public short GroupSequenceState { get; set; }
        #endregion
    }
}
