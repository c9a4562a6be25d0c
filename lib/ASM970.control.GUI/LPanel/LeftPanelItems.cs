/*
 * Defines the shared types of the left panel: the open-tab and split-device enums, the delegates
 * for simple-operation selections, the list and tree item classes, and the event argument classes.
 * MainLeftPanel creates the item classes and raises its events with the clicked item as sender, so
 * a subscriber reads the IDs straight off the sender. openmode values double as tab indexes,
 * because MainLeftPanel casts SelectedIndex to openmode. MonDevice.HOME has the same value as
 * MONITOR, so the two cannot be told apart at run time. A non-global camera LID packs the unit and
 * camera, so unit 3, camera 12 gives 300012. The unit ID is a short, a string or an int depending
 * on the item class, so comparisons between them go through ToString.
 */
using System;
using System.Windows.Controls;

namespace ASM970.control.GUI.LPanel
{
    #region 列挙・デリゲート
    /// <summary>
    /// 左パネルで開いているタブ（前回の動作モードとして保存される）
    /// </summary>
    public enum openmode
    {
        /// <summary>モニタツリー</summary>
        MONITOR = 0,
        /// <summary>カメラツリー</summary>
        CAMERA = 1,
    }

    /// <summary>
    /// モニタスタイル画面で分割を変える機器（ホームモニタはモニタの一つ）
    /// </summary>
    public enum MonDevice
    {
        /// <summary>モニタ</summary>
        MONITOR = 0,
        /// <summary>ホームモニタ</summary>
        HOME = MONITOR,
        /// <summary>受信機（録画装置の出力）</summary>
        RX = 1,
    }

    /// <summary>
    /// 簡易操作画面でモニタが選ばれた
    /// </summary>
    /// <param name="sender">左パネル</param>
    /// <param name="MonitorLID">モニタ論理ID</param>
    public delegate void SimpleOperationMointorSelectEventHandler(object sender, int MonitorLID);

    /// <summary>
    /// 簡易操作画面でカメラが選ばれた
    /// </summary>
    /// <param name="sender">左パネル</param>
    /// <param name="CameraLID">カメラ論理ID（グローバル番号でない場合はユニット番号×100000＋カメラ番号）</param>
    public delegate void SimpleOperationCameraSelectEventHandler(object sender, int CameraLID);
    #endregion

    #region ツリー項目（イベントの sender）
    /// <summary>
    /// エリア一覧の項目
    /// </summary>
    public class AreaItem : ListBoxItem
    {
        /// <summary>エリア番号</summary>
        public string ID { get; set; }

        /// <summary>エリアの地図ID</summary>
        public int MapID { get; set; }
    }

    /// <summary>
    /// モニタツリーの項目
    /// </summary>
    public class MonitorItem : TreeViewItem
    {
        /// <summary>モニタ論理ID</summary>
        public string LogicalID { get; set; }

        /// <summary>モニタグループ名（ホームモニタは "HOME_MONITOR"）</summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// カメラツリーのユニット見出し
    /// </summary>
    public class CameraUnitGroup : TreeViewItem
    {
        /// <summary>ユニットID</summary>
        public short UnitID { get; set; }
    }

    /// <summary>
    /// カメラツリーのカメラ項目
    /// </summary>
    public class CameraItem : TreeViewItem
    {
        /// <summary>カメラ論理ID（グローバル番号でない場合はユニット番号×100000＋カメラ番号）</summary>
        public int CameraLID { get; set; }

        /// <summary>ユニットID</summary>
        public string UnitID { get; set; }

        /// <summary>ユニット内のカメラ番号</summary>
        internal int LogicalID { get; set; }
    }

    /// <summary>
    /// カメラツリーの録画装置項目
    /// </summary>
    public class RecorderItem : TreeViewItem
    {
        /// <summary>録画装置論理ID</summary>
        public int DvrID { get; set; }

        /// <summary>ユニットID</summary>
        public int UnitID { get; set; }
    }
    #endregion

    #region イベント引数
    /// <summary>
    /// エリア・モニタ構成XMLの解析に失敗した
    /// </summary>
    public class XmlAnalyzeArgs : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public XmlAnalyzeArgs(string message)
        {
            // The private setter fixes the text once the argument is built, so every handler of
            // one event sees the same message.
            Message = message;
        }

        /// <summary>メッセージ</summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// モニタを指定するイベントの引数
    /// </summary>
    public class MonitorIDEventArgs : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public MonitorIDEventArgs(string monitorID)
        {
            // MainLeftPanel builds this from an int monitor ID with ToString, the same text form
            // as MonitorItem.LogicalID.
            this.monitorID = monitorID;
        }

        /// <summary>モニタ論理ID</summary>
        public string monitorID { get; private set; }
    }

    /// <summary>
    /// モニタ画面のスナップショット要求
    /// </summary>
    public class RequireImageEventArgs : MonitorIDEventArgs
    {
        /// <summary>コンストラクタ</summary>
        public RequireImageEventArgs(string monitorID, int mode) : base(monitorID)
        {
            // selectTile passes 0 here every time a monitor is chosen in the simple operation
            // window.
            this.mode = mode;
        }

        /// <summary>スナップショットのモード（0:簡易操作画面の表示）</summary>
        public int mode { get; private set; }
    }

    /// <summary>
    /// クロッピング設定の保存要求
    /// </summary>
    public class CroppingSettingEventArgs : EventArgs
    {
        /// <summary>カメラのIPアドレス</summary>
        public string IPA { get; set; }

        /// <summary>チャネル</summary>
        public string CH { get; set; }

        /// <summary>保存先</summary>
        public ClsCroppingSettings.SaveTargetType Target { get; set; }
    }
    #endregion
}
