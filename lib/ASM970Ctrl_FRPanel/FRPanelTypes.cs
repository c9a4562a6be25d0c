/*
 * Holds the shared data and event-argument types of the fire alarm panel. FireAlarmListItem is one
 * active alarm reported by a fire receiver. The panel keeps one list of these per receiver, and
 * fAdded marks alarms new in the latest report. FRDownLoadListItem and FRDownloadParamEventArgs
 * carry a download request for selected log rows, while CamListItem carries one camera's recorder
 * connection and download period. The camera ID in these types is the logical ID when global, or
 * unit × 100000 + logical ID otherwise; for example, unit 3 and logical ID 12 give 300012.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ASM970.control.GUI.FRPanel
{
    #region 列挙
    /// <summary>
    /// 火災アラームのカメラ操作
    /// </summary>
    public enum eVideoControls
    {
        /// <summary>カメラ選択（ライブ）</summary>
        Select,
        /// <summary>アラーム時刻から再生</summary>
        Playback,
    }
    #endregion

    #region データ
    /// <summary>
    /// 火災受信機で発生中のアラーム1件
    /// </summary>
    public class FireAlarmListItem
    {
        /// <summary>発生日時</summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>区域</summary>
        public int Zone { get; set; }
        /// <summary>番地</summary>
        public int Addr { get; set; }
        /// <summary>状態（"Fire" など）</summary>
        public string State { get; set; }
        /// <summary>この通知で加わったアラーム</summary>
        public bool fAdded { get; set; }

        /// <summary>
        /// 写しを作る
        /// </summary>
        /// <param name="added">写しの fAdded</param>
        internal FireAlarmListItem Copy(bool added)
        {
            // MemberwiseClone copies every field; since they are all value types or strings, the
            // copy shares nothing that can change with the original.
            FireAlarmListItem item = (FireAlarmListItem)MemberwiseClone();
            // Only the added flag differs, so the same alarm can be kept as new in one list and as
            // existing in another.
            item.fAdded = added;
            return item;
        }
    }

    /// <summary>
    /// ダウンロードする火災ログ1件（カメラとアラーム時刻）
    /// </summary>
    public class FRDownLoadListItem
    {
        /// <summary>カメラID（非グローバル時はユニット×100000＋論理ID）</summary>
        public uint camId { get; set; }
        /// <summary>アラーム時刻（ダウンロード開始時刻）</summary>
        public DateTime startTime { get; set; }
    }

    /// <summary>
    /// カメラ1台の録画装置接続情報（火災アラームのダウンロード先）
    /// </summary>
    public class CamListItem : ListBoxItem
    {
        /// <summary>ユニットID</summary>
        public int UnitID { get; set; }
        /// <summary>カメラの論理ID</summary>
        public int CameraNo { get; set; }
        /// <summary>録画装置のチャネル</summary>
        public string Chnl { get; set; }
        /// <summary>録画装置のアドレス</summary>
        public string IPA { get; set; }
        /// <summary>録画装置のポート</summary>
        public string Port { get; set; }
        /// <summary>録画装置のユーザ名</summary>
        public string Username { get; set; }
        /// <summary>録画装置のパスワード</summary>
        public string Password { get; set; }
        /// <summary>録画装置の種別（-1:不明）</summary>
        public int DeviceType { get; set; }
        /// <summary>ダウンロード開始日時</summary>
        public DateTime startTime { get; set; }
        /// <summary>ダウンロード終了日時</summary>
        public DateTime endTime { get; set; }
    }
    #endregion

    #region イベント引数
    /// <summary>
    /// 火災受信機との接続状態の変化
    /// </summary>
    public class ConnectStateChangedEventArgs : EventArgs
    {
        /// <summary>火災受信機ID</summary>
        public int UnitID { get; set; }
        /// <summary>接続した場合 true、切断した場合 false</summary>
        public bool Connected { get; set; }
    }

    /// <summary>
    /// 火災受信機1台の発生中アラーム一覧
    /// </summary>
    public class FireAlarmListEventArgs : EventArgs
    {
        /// <summary>火災受信機ID</summary>
        public int FAUnitID { get; set; }
        /// <summary>火災受信機のアドレス</summary>
        public string IPA { get; set; }
        /// <summary>発生中のアラーム</summary>
        public List<FireAlarmListItem> FireAlarmList { get; set; }
    }

    /// <summary>
    /// カメラ操作の要求
    /// </summary>
    public class VideoControlEventArgs : EventArgs
    {
        /// <summary>操作</summary>
        public eVideoControls control { get; set; }
        /// <summary>カメラID（非グローバル時はユニット×100000＋論理ID）</summary>
        public string cameraId { get; set; }
        /// <summary>アラーム時刻</summary>
        public DateTime startDate { get; set; }
    }

    /// <summary>
    /// 火災ログからのダウンロード要求
    /// </summary>
    public class FRDownloadParamEventArgs : EventArgs
    {
        /// <summary>ダウンロードするログ</summary>
        public List<FRDownLoadListItem> downloadList { get; set; }
        /// <summary>アラーム時刻からのダウンロード時間（分）</summary>
        public int downloadDurationMin { get; set; }
        /// <summary>音声付き</summary>
        public bool audioDownload { get; set; }
        /// <summary>CD/DVDに書き込む</summary>
        public bool burnToCDDVD { get; set; }
        /// <summary>ビューアも保存する</summary>
        public bool viewerDownload { get; set; }
        /// <summary>ログ種別（0:一般 1:火災）</summary>
        public int logkind { get; set; }
    }

    /// <summary>
    /// 火災ログ検索の要求
    /// </summary>
    public class FRSAlarmlogEventArg : EventArgs
    {
        /// <summary>開始日時</summary>
        public DateTime startTime { get; set; }
        /// <summary>終了日時</summary>
        public DateTime endTime { get; set; }
        /// <summary>区域（空は全て）</summary>
        public string zone { get; set; }
        /// <summary>番地（空は全て）</summary>
        public string addr { get; set; }
        /// <summary>ログ種別（0:一般 1:火災）</summary>
        public int skind { get; set; }
    }

    /// <summary>
    /// 火災ログ検索の終了
    /// </summary>
    public class FRSEndEventArg : EventArgs
    {
        /// <summary>ログ種別（0:一般 1:火災）</summary>
        public int LogKind { get; set; }
        /// <summary>件数</summary>
        public int Count { get; set; }
        /// <summary>結果XML（&lt;FireLog&gt;&lt;Log Time UnitID Zone Addr State/&gt;…&lt;/FireLog&gt;）</summary>
        public string Result { get; set; }
    }

    /// <summary>
    /// 火災受信機のエラー
    /// </summary>
    public class FRSErrorEventArg : EventArgs
    {
        /// <summary>エラー種別（4:接続できない）</summary>
        public int errType { get; set; }
    }
    #endregion
}
