namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>
    /// モニタからの終了要求の理由
    /// </summary>
    public enum EndReason
    {
        /// <summary>ログアウト</summary>
        NORMAL_LOGOUT = 1,
        /// <summary>終了</summary>
        NORMAL_END = 2,
    }

    /// <summary>
    /// モニタのエラーの種類
    /// </summary>
    public enum ErrorType
    {
        /// <summary>PSAPI（ネットワークAPI）のエラー</summary>
        PSAPI = 1,
    }

    /// <summary>
    /// モニタのエラーの詳細
    /// </summary>
    public enum ErrorDetail
    {
        /// <summary>モニタウィンドウの作成に失敗</summary>
        MONITOR_INIT_ERROR = 1,
    }

    /// <summary>
    /// モニタが受ける通知の機能番号
    /// </summary>
    public enum ReceiveMessageFunNo
    {
        /// <summary>カメラ・エンコーダ・録画装置のヘルスチェック状態</summary>
        TRANS_HEALTH_STATUS_NOTICE_CAMENCREC = 47,
        /// <summary>録画ユニットのヘルスチェック状態</summary>
        TRANS_HEALTH_STATUS_NOTICE_RECUNIT = 48,
        /// <summary>ASR500のカメラ情報</summary>
        TRANS_ASR500CAM_NOTICE = 49,
        /// <summary>VISVRのカメラ情報</summary>
        TRANS_VISVRCAM_NOTICE = 50,
    }

    /// <summary>
    /// リモート通信の定義
    /// </summary>
    public static class RemoteTransObject
    {
        /// <summary>
        /// モニタへ送るイベントの機能番号
        /// </summary>
        public enum EventId
        {
            /// <summary>同期再生の操作</summary>
            EventId_SyncPlay = 16,
        }
    }
}
