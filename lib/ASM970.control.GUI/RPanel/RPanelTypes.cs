/*
 * Holds the plain data and event-argument types passed between the right panel, its alarm rows and
 * the host. AlarmSt is a row's live alarm record; the panel fills it from the alarm attributes and
 * updates its state on each alarm notice. AlmData and StructAlmXML carry a new alarm and its
 * source to the popup handler. DownloadItem is one file of a download and also the entry shown in
 * the download list, and Split cuts a chosen period into such files. The event-argument classes
 * only carry values that the panel sets when it raises its events.
 */
using System;
using System.Collections.Generic;
using ASM970.Lib.Alarm;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.control.GUI.RPanel
{
    #region 列挙
    /// <summary>
    /// 右パネルの表示画面（パネル表示状態として保存される）
    /// </summary>
    public enum R_openmode
    {
        /// <summary>ライブ画面（アラーム一覧・モニタ制御・シーケンス）</summary>
        MODE_LIVE = 0,
        /// <summary>ダウンロード画面（ダウンロード権限のある利用者だけ）</summary>
        DevType_EMPTY = 1,
    }

    /// <summary>
    /// シーケンス制御コード（m_mpu.SequenceControl）
    /// </summary>
    public enum ControlCodeList
    {
        /// <summary>再生</summary>
        PLAY_START = 0,
        /// <summary>一時停止</summary>
        PAUSE_START = 1,
        /// <summary>前へ</summary>
        UP = 2,
        /// <summary>次へ</summary>
        DOWN = 3,
        /// <summary>停止</summary>
        STOP = 4,
    }
    #endregion

    #region データ
    /// <summary>
    /// アラーム一覧の1件
    /// </summary>
    public class AlarmSt
    {
        /// <summary>アラームID</summary>
        public int AlarmID { get; set; }
        /// <summary>発生元機器の論理ID（カメラID など）</summary>
        public int AlarmSrcID { get; set; }
        /// <summary>発生元機器の種別（0:カメラ 1:録画機・I/O）</summary>
        public int srcDevType { get; set; }
        /// <summary>発生元種別（SourceType）</summary>
        public int srcType { get; set; }
        /// <summary>アラーム状態（AlarmStatus）</summary>
        public short AlarmState { get; set; }
        /// <summary>発生日時（一覧が受けた日時）</summary>
        public DateTime Dt { get; set; }
        /// <summary>表示名（アラーム属性の表示名、無ければ発生元機器名）</summary>
        public string Display { get; set; }
        /// <summary>発生元機器名</summary>
        public string SrcName { get; set; }
    }

    /// <summary>
    /// アラーム属性（ストラクチャリスト 7 の Alarm）から分かる発生元
    /// </summary>
    public class StructAlmXML
    {
        /// <summary>発生元機器の種別（0:カメラ 1:録画機・I/O）</summary>
        public int nSrcDevType { get; set; }
        /// <summary>発生元機器の論理ID</summary>
        public int nSrcLID { get; set; }
        /// <summary>発生元機器名</summary>
        public string strSrcName { get; set; }
    }

    /// <summary>
    /// ポップアップに渡すアラームのデータ
    /// </summary>
    public class AlmData : AlarmData
    {
        /// <summary>発生元</summary>
        public StructAlmXML myStructAlmXML { get; set; }
    }

    /// <summary>
    /// ダウンロード一覧の1件（録画を区切った1ファイル分）
    /// </summary>
    public class DownloadItem
    {
        /// <summary>カメラの表示ID</summary>
        public string CamID { get; set; }
        /// <summary>録画機</summary>
        public clsRecorder Recorder { get; set; }
        /// <summary>開始日時</summary>
        public DateTime Start { get; set; }
        /// <summary>終了日時</summary>
        public DateTime End { get; set; }
        /// <summary>保存ファイル名（拡張子なし）</summary>
        public string FileName { get; set; }
        /// <summary>結果の表示</summary>
        public string Result { get; set; } = string.Empty;

        /// <summary>
        /// 一覧の表示
        /// </summary>
        public override string ToString()
        {
            // The download list box shows this text, so after Result changes the list has to be
            // refreshed before OK, NG or Cancelled appears.
            return FileName + "  " + Result;
        }

        /// <summary>
        /// 期間を minutes 分ずつに区切る（最後は残り）。例: 5分で 10:00〜10:12 は 10:00〜10:05, 10:05〜10:10, 10:10〜10:12
        /// </summary>
        public static List<KeyValuePair<DateTime, DateTime>> Split(DateTime from, DateTime to, int minutes)
        {
            List<KeyValuePair<DateTime, DateTime>> parts = new List<KeyValuePair<DateTime, DateTime>>();
            DateTime start = from;
            // A part is cut off only while more than minutes remain, so the last part can be a
            // full part. With 5 minutes, 10:00 to 10:10 gives 10:00–10:05 and 10:05–10:10, not a
            // third empty part. With zero or negative minutes the loop never runs, and the whole
            // period is one part.
            while (minutes > 0 && (to - start).TotalMinutes > minutes)
            {
                // Each part starts exactly where the previous one ended, so the parts touch with
                // no gap or overlap, and every part but the last is exactly minutes long.
                parts.Add(new KeyValuePair<DateTime, DateTime>(start, start.AddMinutes(minutes)));
                start = start.AddMinutes(minutes);
            }
            // The remainder is always added, so the result is never empty. If from is not before
            // to, the result is the single pair (from, to).
            parts.Add(new KeyValuePair<DateTime, DateTime>(start, to));
            return parts;
        }
    }
    #endregion

    #region イベント引数
    /// <summary>
    /// アラーム一覧のボタンのイベント引数
    /// </summary>
    public class MyClickArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="almState">操作（AllReset / Reset / Suspend / Ack / Select / Armed / Release。一覧外のボタンは null）</param>
        /// <param name="item">操作したアラーム（無ければ null）</param>
        public MyClickArgs(string almState, AlarmListPanelItem item)
        {
            // The panel passes null for almState from buttons outside the alarm list, and null for
            // item when no row is selected.
            myAlmState = almState;
            myEa = item;
        }

        /// <summary>操作</summary>
        public string myAlmState { get; private set; }

        /// <summary>操作したアラーム（MINE がそのアラーム）</summary>
        public AlarmListPanelItem myEa { get; private set; }
    }

    /// <summary>
    /// 一覧から消えたアラームの発生元カメラ
    /// </summary>
    public class AlarmCamIDArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AlarmCamIDArgs(int camID)
        {
            // The panel passes the removed row's SrcLID, which stays -1 when the alarm's source
            // was not found in the alarm attributes.
            AlarmCamID = camID;
        }

        /// <summary>発生元カメラID</summary>
        public int AlarmCamID { get; private set; }
    }

    /// <summary>
    /// 新しく発生したアラームのポップアップ要求
    /// </summary>
    public class AlarmPopupEventArgs : EventArgs
    {
        /// <summary>アラーム</summary>
        public AlmData almData { get; set; }

        /// <summary>発生日時</summary>
        public DateTime dt { get; set; }
    }

    /// <summary>
    /// 制御コードのイベント引数（音声、シーケンス制御）
    /// </summary>
    public class ControlCode : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControlCode(int code)
        {
            // Holds a ControlCodeList value for tour and group sequence controls, or the audio
            // button's Tag value (1 on, 0 off) for audio.
            this.code = code;
        }

        /// <summary>制御コード</summary>
        public int code { get; private set; }
    }

    /// <summary>
    /// モニタの画面表示（OSD）設定
    /// </summary>
    public class onSubmitArgs : EventArgs
    {
        /// <summary>カメラタイトル</summary>
        public bool CameraTitle { get; set; }
        /// <summary>文字情報</summary>
        public bool TextInfo { get; set; }
        /// <summary>画面ID</summary>
        public bool ScreenID { get; set; }
        /// <summary>日時</summary>
        public bool TimeDate { get; set; }
    }

    /// <summary>
    /// 映像解析（AVMD）の設定
    /// </summary>
    public class onSubmit2Args : EventArgs
    {
        /// <summary>事前確定</summary>
        public bool BeforeDetermined { get; set; }
        /// <summary>侵入者</summary>
        public bool Intruder { get; set; }
        /// <summary>侵入者追跡</summary>
        public bool IntruderTrack { get; set; }
        /// <summary>置き去り</summary>
        public bool ObjectAbandonment { get; set; }
        /// <summary>顔検知</summary>
        public bool FaceDetect { get; set; }
    }
    #endregion
}
