using System;
using System.Collections.Generic;
using System.Data;

namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>
    /// コントローラとモニタウィンドウの間で送受信するメッセージ
    /// </summary>
    [Serializable]
    public class EventObj
    {
        #region 種別
        /// <summary>イベント番号（0：モニタのイベント、1：モニタのエラー）</summary>
        public int EventNo { get; set; }

        /// <summary>機能番号（EventNo 0 の内容を表す）</summary>
        public int FunctionNo { get; set; }

        /// <summary>送信元モニタウィンドウの番号（1～）</summary>
        public int MonitorWindowNumber { get; set; }
        #endregion

        #region モニタからの通知
        /// <summary>エラー情報</summary>
        public clsErrorNotification ErrorNotice { get; set; }

        /// <summary>再生状態</summary>
        public clsMonitorStateNotification MonitorStateNotice { get; set; }

        /// <summary>画面の座標位置指示</summary>
        public clsSelectPosNotification SelectPosNotice { get; set; }

        /// <summary>ドラッグズーム範囲</summary>
        public clsDragZoomData DragZoomData { get; set; }

        /// <summary>顔登録する顔</summary>
        public clsSelectedFace SelectedFace { get; set; }

        /// <summary>ヘルスチェック表示要求</summary>
        public ClsHealthStatusReq GetHealthStatusReq { get; set; }

        /// <summary>同期再生の対象チャネル</summary>
        public List<int> SyncTargetMonList { get; set; }

        /// <summary>終了要求の理由</summary>
        public EndReason EndFromMonitor { get; set; }

        /// <summary>On/Off（モニタロック、OSD、AVMD、音声、全画面、魚眼切出し）</summary>
        public bool OnOff { get; set; }

        /// <summary>ワンショットズームの向き（正：寄り、負：引き）</summary>
        public int Zoom { get; set; }

        /// <summary>再生制御する画面の番号（モニタウィンドウ内）</summary>
        public int MonViewNum { get; set; }

        /// <summary>PCの全画面表示の表示位置</summary>
        public short ScreenPosition { get; set; }

        /// <summary>設定ファイル（ini）のフォルダ</summary>
        public string IniFileDirPath { get; set; }

        /// <summary>クロッピング設定タブを表示できるか</summary>
        public bool IsDisplayableCroppingSetup { get; set; }
        #endregion

        #region 両方向の通知
        /// <summary>画面分割</summary>
        public clsMonitorDivNotification MonDivNotice { get; set; }

        /// <summary>画面選択</summary>
        public clsMonSelectNotification MonSelectNotice { get; set; }

        /// <summary>再生位置</summary>
        public clsTimeNotification PlayTimeNotice { get; set; }

        /// <summary>モニタ画像のスナップショット</summary>
        public ClsMonitorImageSnapShot MonitorImageSnapShot { get; set; }

        /// <summary>クロッピング設定（キー：IPアドレスとチャネル）</summary>
        public Dictionary<string, ClsCroppingInfo> CroppingInfos { get; set; }
        #endregion

        #region モニタへの通知
        /// <summary>起動情報</summary>
        public clsStartNotification StartNotice { get; set; }

        /// <summary>マルチキャスト自動開始情報</summary>
        public clsMultiCastAutoStart MultiCastAutoStart { get; set; }

        /// <summary>音声受信情報</summary>
        public Dictionary<string, string> AudioRecep { get; set; }

        /// <summary>音声送信情報</summary>
        public Dictionary<string, string> AudioTrans { get; set; }

        /// <summary>プライバシーマスク情報</summary>
        public List<string> PrivacyMask { get; set; }

        /// <summary>ドラッグズーム対応のi-PRO情報</summary>
        public List<string> IproForDragzoom { get; set; }

        /// <summary>画像情報</summary>
        public List<string> ImageInfoList { get; set; }

        /// <summary>魚眼対応の機種</summary>
        public List<string> FisheyeSupportModelList { get; set; }

        /// <summary>顔照合を使うか</summary>
        public bool IsFace { get; set; }

        /// <summary>顔登録を使うか</summary>
        public bool IsFaceReg { get; set; }

        /// <summary>顔検索を使うか</summary>
        public bool IsFaceSearch { get; set; }

        /// <summary>KnowWhoサーバを使うか</summary>
        public bool IsFaceKnowWho { get; set; }

        /// <summary>魚眼カメラを使うか</summary>
        public bool IsFisheyeCamera { get; set; }

        /// <summary>視認性向上のライセンスがあるか</summary>
        public bool IsVisibilityEnhancementLicense { get; set; }

        /// <summary>視認性向上の権限があるか</summary>
        public bool IsVisibilityEnhancementAuthority { get; set; }

        /// <summary>操作ログ変換の起動パラメータ</summary>
        public string OperationLogParam { get; set; }

        /// <summary>操作ログのフォルダ</summary>
        public string OpeLogFolderPath { get; set; }

        /// <summary>ASR500のカメラ情報</summary>
        public DataTable ASR500CamID { get; set; }

        /// <summary>VISVRのカメラ情報</summary>
        public DataTable VISVRCamID { get; set; }

        /// <summary>クロッピング共通設定</summary>
        public ClsCroppingCommonInfo CroppingCommonInfo { get; set; }

        /// <summary>同期再生の設定</summary>
        public List<clsSyncPlaySetNotification> SyncPlayNoticeList { get; set; }

        /// <summary>同期再生の操作</summary>
        public clsSyncPlayCmdNotification SyncPlayCmdNotice { get; set; }

        /// <summary>カメラ制御情報</summary>
        public ClsCameraControlInfo CameraControlInfo { get; set; }

        /// <summary>変更された設定項目の名前</summary>
        public string RegistryName { get; set; }

        /// <summary>変更された設定項目の名前の一覧</summary>
        public List<string> RegistryNameList { get; set; }

        /// <summary>サーバのIPアドレス</summary>
        public string ServerIPA { get; set; }

        /// <summary>録画装置の冗長化情報</summary>
        public ClsRecRddNotify RecRddNotify { get; set; }

        /// <summary>ヘルスチェック状態（1件）</summary>
        public ClsHealthStatus HealthStatusNotice { get; set; }

        /// <summary>ヘルスチェック状態（一覧）</summary>
        public List<ClsHealthStatus> HealthStatusNoticeList { get; set; }
        #endregion
    }
}
