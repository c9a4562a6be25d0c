using System;
using System.Collections.Generic;

namespace ASM970.Lib.RemoteTransObject
{
    #region モニタからの通知
    /// <summary>
    /// モニタのエラー情報
    /// </summary>
    [Serializable]
    public class clsErrorNotification
    {
        /// <summary>エラーの種類（ErrorType）</summary>
        public int OccurredError { get; set; }
        /// <summary>エラーコード（PSAPIのコード、または ErrorDetail）</summary>
        public int ErrorCode { get; set; }
        /// <summary>エラー内容</summary>
        public string ErrorMes { get; set; }
        /// <summary>エラーが起きた機器のIPアドレス</summary>
        public string IPAddress { get; set; }
    }

    /// <summary>
    /// 画面の再生状態
    /// </summary>
    [Serializable]
    public class clsMonitorStateNotification
    {
        /// <summary>チャネル（モニタウィンドウ内）</summary>
        public int chNo { get; set; }
        /// <summary>状態（"LIVE"、"PLAY"、"SYNC"）</summary>
        public string MonitorState { get; set; }
    }

    /// <summary>
    /// 画面の座標位置指示
    /// </summary>
    [Serializable]
    public class clsSelectPosNotification
    {
        /// <summary>X座標</summary>
        public short PosX { get; set; }
        /// <summary>Y座標</summary>
        public short PosY { get; set; }
    }

    /// <summary>
    /// ドラッグズームの範囲
    /// </summary>
    [Serializable]
    public class clsDragZoomData
    {
        /// <summary>開始位置</summary>
        public clsDragZoomPosition StartPosition { get; set; }
        /// <summary>終了位置</summary>
        public clsDragZoomPosition EndPosition { get; set; }
    }

    /// <summary>
    /// ドラッグズームの位置
    /// </summary>
    [Serializable]
    public class clsDragZoomPosition
    {
        /// <summary>X座標</summary>
        public int PosX { get; set; }
        /// <summary>Y座標</summary>
        public int PosY { get; set; }
    }

    /// <summary>
    /// 顔登録する顔
    /// </summary>
    [Serializable]
    public class clsSelectedFace
    {
        /// <summary>顔画像</summary>
        public byte[] SelectedFaceImage { get; set; }
        /// <summary>操作番号</summary>
        public int OperateNo { get; set; }
        /// <summary>顔の位置X</summary>
        public int FacePosX { get; set; }
        /// <summary>顔の位置Y</summary>
        public int FacePosY { get; set; }
        /// <summary>顔の幅</summary>
        public int FacePosW { get; set; }
        /// <summary>顔の高さ</summary>
        public int FacePosH { get; set; }
    }

    /// <summary>
    /// ヘルスチェック表示要求
    /// </summary>
    [Serializable]
    public class ClsHealthStatusReq
    {
        /// <summary>通知を求める機器（"IPアドレス:ポート"）の一覧</summary>
        public List<string> IPAPortList { get; set; }
    }
    #endregion

    #region 両方向の通知
    /// <summary>
    /// 画面分割
    /// </summary>
    [Serializable]
    public class clsMonitorDivNotification
    {
        /// <summary>画面分割</summary>
        public short MonitorDivID { get; set; }
        /// <summary>表示パターン</summary>
        public short MonitorDispPattern { get; set; }
    }

    /// <summary>
    /// 画面選択
    /// </summary>
    [Serializable]
    public class clsMonSelectNotification
    {
        /// <summary>チャネル</summary>
        public int MonitorCh { get; set; }
        /// <summary>選択状態（1：選択、0：非選択）</summary>
        public int MonitorSelectState { get; set; }
    }

    /// <summary>
    /// 再生位置
    /// </summary>
    [Serializable]
    public class clsTimeNotification
    {
        /// <summary>チャネル（モニタウィンドウ内）</summary>
        public int chNo { get; set; }
        /// <summary>再生モード</summary>
        public int PlayMode { get; set; }
        /// <summary>同期モード（0：単独再生、その他：同期再生）</summary>
        public int SyncMode { get; set; }
        /// <summary>再生位置の日時</summary>
        public DateTime PlayDateTime { get; set; }
    }

    /// <summary>
    /// モニタ画像のスナップショット
    /// </summary>
    [Serializable]
    public class ClsMonitorImageSnapShot
    {
        /// <summary>モニタウィンドウ内の画面位置</summary>
        public int MonitorPos { get; set; }
        /// <summary>スナップショットのモード</summary>
        public int SnapShotMode { get; set; }
        /// <summary>撮った画像（モニタからの応答）</summary>
        public byte[] SnapShotImage { get; set; }
    }

    /// <summary>
    /// カメラ1台分のクロッピング設定
    /// </summary>
    [Serializable]
    public class ClsCroppingInfo
    {
        /// <summary>5A切出しのID1</summary>
        public ClsCroppingAreaInfo Crop5A_ID1 { get; set; }
    }

    /// <summary>
    /// 切出し1つ分の設定
    /// </summary>
    [Serializable]
    public class ClsCroppingAreaInfo
    {
        /// <summary>基準の幅</summary>
        public int BaseWidth { get; set; }
        /// <summary>基準の高さ</summary>
        public int BaseHeight { get; set; }
    }
    #endregion

    #region モニタへの通知
    /// <summary>
    /// 起動情報
    /// </summary>
    [Serializable]
    public class clsStartNotification
    {
        /// <summary>ユーザID</summary>
        public int UserID { get; set; }
        /// <summary>ポート番号</summary>
        public int PortNo { get; set; }
        /// <summary>サーバのIPアドレス</summary>
        public string ASC970ServerIPAddress { get; set; }
        /// <summary>自PCのIPアドレス</summary>
        public string LocalIPAddress { get; set; }
    }

    /// <summary>
    /// マルチキャスト自動開始情報
    /// </summary>
    [Serializable]
    public class clsMultiCastAutoStart
    {
        /// <summary>マルチキャスト自動開始の機種（ModelCode）</summary>
        public List<string> MultiCastAS { get; set; }
        /// <summary>i-PRO対応の機種</summary>
        public List<string> IPROSUPPORT { get; set; }
    }

    /// <summary>
    /// クロッピング共通設定
    /// </summary>
    [Serializable]
    public class ClsCroppingCommonInfo
    {
        /// <summary>対応する解像度の幅</summary>
        public int SuportResolutionWidth { get; set; }
        /// <summary>対応する解像度の高さ</summary>
        public int SuportResolutionHeight { get; set; }
    }

    /// <summary>
    /// 同期再生の設定（録画装置1チャネル分）
    /// </summary>
    [Serializable]
    public class clsSyncPlaySetNotification
    {
        /// <summary>画面のチャネル</summary>
        public int ChNo { get; set; }
        /// <summary>録画装置のIPアドレス</summary>
        public string IPAddress { get; set; }
        /// <summary>録画装置の種類</summary>
        public int DeviceType { get; set; }
        /// <summary>録画装置のポート番号</summary>
        public int PortNum { get; set; }
        /// <summary>ユーザ名</summary>
        public string UserName { get; set; }
        /// <summary>パスワード</summary>
        public string PassWD { get; set; }
        /// <summary>録画装置のチャネル</summary>
        public int DispCH { get; set; }
        /// <summary>再生開始日時（UTC、"yyyy/MM/ddUHH:mm:ss"）</summary>
        public string PlayDateTime { get; set; }
    }

    /// <summary>
    /// 同期再生の操作
    /// </summary>
    [Serializable]
    public class clsSyncPlayCmdNotification
    {
        /// <summary>操作（"PLAY"、"PAUSE"、"FF"、"REW" など）</summary>
        public string PlayCmd { get; set; }
        /// <summary>早送り・巻戻しの速度</summary>
        public int STEP { get; set; }
        /// <summary>再生日時</summary>
        public string PlayDateTime { get; set; }
    }

    /// <summary>
    /// カメラ制御情報
    /// </summary>
    [Serializable]
    public class ClsCameraControlInfo
    {
        /// <summary>パン</summary>
        public int Pan { get; set; }
        /// <summary>チルト</summary>
        public int Tilt { get; set; }
        /// <summary>ズーム</summary>
        public short Zoom { get; set; }
    }

    /// <summary>
    /// 録画装置の冗長化情報
    /// </summary>
    [Serializable]
    public class ClsRecRddNotify
    {
        /// <summary>ユニット番号</summary>
        public short xml_unitNumber { get; set; }
        /// <summary>ユニットのXML</summary>
        public string xmlStr_MainRecorder { get; set; }
        /// <summary>冗長化状態のXML</summary>
        public string xmlStr_RecRddStatus { get; set; }
        /// <summary>冗長化履歴のXML</summary>
        public string xmlStr_RecRddHistory { get; set; }
        /// <summary>バックアップ録画装置のXML</summary>
        public string xmlStr_BackupRecorder { get; set; }
    }

    /// <summary>
    /// 機器1台分のヘルスチェック状態
    /// </summary>
    [Serializable]
    public class ClsHealthStatus
    {
        /// <summary>機器（"IPアドレス:ポート"）</summary>
        public string IPAPort { get; set; }
        /// <summary>状態</summary>
        public int HlsState { get; set; }
    }
    #endregion
}
