using System;

namespace ASM970.control.GUI.PBPanel
{
    #region デリゲート
    /// <summary>
    /// タイムラインの更新要求（onTLRenew / onTLReload / onTLAutoRenew）
    /// </summary>
    /// <param name="syncmode">タイムライン (0:単独再生 1:同期再生)</param>
    /// <param name="targetDay">表示する日時</param>
    public delegate void onTLDLG(int syncmode, DateTime targetDay);

    /// <summary>
    /// 時計の時刻の要求（onTLGetTime）
    /// </summary>
    /// <param name="syncmode">タイムライン (0:単独再生 1:同期再生)</param>
    public delegate void onTLGetTimeDLG(int syncmode);
    #endregion

    #region 列挙
    /// <summary>
    /// 再生パネルのタブ（タイムラインのモードと同じ値）
    /// </summary>
    public enum TabIndexes
    {
        /// <summary>単独再生</summary>
        INSTANT = 0,
        /// <summary>同期再生</summary>
        SYNC = 1,
    }

    /// <summary>
    /// 再生パネルの操作要素。ボタンの値は制御PCへ送る再生制御コード（DVRPlayControl）と同じ
    /// </summary>
    public enum PlayCtlElemIndex : short
    {
        /// <summary>停止</summary>
        P_STOP_BTN = 0,
        /// <summary>一時停止</summary>
        P_PAUSE_BTN = 1,
        /// <summary>再生</summary>
        P_PLAY_BTN = 2,
        /// <summary>早送り</summary>
        P_FF_BTN = 3,
        /// <summary>早戻し</summary>
        P_RW_BTN = 4,
        /// <summary>コマ送り</summary>
        P_NEXTFRAME_BTN = 5,
        /// <summary>コマ戻し</summary>
        P_PREVFRAME_BTN = 6,
        /// <summary>画面選択</summary>
        P_VIEWSELECT_BTN = 11,
        /// <summary>逆再生</summary>
        P_BPLAY_BTN = 12,
        /// <summary>ライブ（アラーム一覧の項目のライブボタン）</summary>
        P_LIVE_BTN = 13,
    }

    /// <summary>
    /// モニタ毎の再生状態
    /// </summary>
    public enum PlayStatus
    {
        /// <summary>状態なし</summary>
        PLAYSTATUS_NONE = 0,
        /// <summary>停止</summary>
        STOP = 1,
        /// <summary>ライブ表示中（再生待ち）</summary>
        WAITINGLIVE = 2,
        /// <summary>ライブ表示中（再生待ち）</summary>
        WAITING = WAITINGLIVE,
        /// <summary>再生中</summary>
        PLAY = 3,
        /// <summary>再生中</summary>
        PLAYSTATUS_PLAY = PLAY,
        /// <summary>一時停止</summary>
        PAUSE = 4,
        /// <summary>一時停止</summary>
        PASUE = PAUSE,
        /// <summary>同期再生の待機（一時停止で揃えた状態）</summary>
        PLAYSTATUS_PAUSE = 5,
        /// <summary>静止</summary>
        PLAYSTATUS_STILL = 6,
        /// <summary>早送り中</summary>
        PLAYSTATUS_SPEED_UP = 7,
        /// <summary>早戻し中</summary>
        PLAYSTATUS_SPEED_DW = 8,
        /// <summary>コマ送り</summary>
        PLAYSTATUS_NEXTFRAME = 9,
        /// <summary>コマ戻し</summary>
        PLAYSTATUS_PREVFRAME = 10,
        /// <summary>再生（再生ボタン）</summary>
        PLAYSTATUS_REVERSE_PLAY = 11,
        /// <summary>逆再生</summary>
        PLAYSTATUS_BPLAY = 12,
        /// <summary>画面選択</summary>
        PLAYSTATUS_VIEWSELECT = 13,
        /// <summary>同期再生中</summary>
        SYNC = 14,
        /// <summary>再生エラー</summary>
        Error = 15,
    }

    /// <summary>
    /// モニタから通知される再生モード（PlayTimeNotice.PlayMode）
    /// </summary>
    public enum PLAY_MODE
    {
        /// <summary>停止</summary>
        STOP = 0,
        /// <summary>単独再生</summary>
        PLAY = 1,
        /// <summary>同期再生</summary>
        SYNC = 3,
    }
    #endregion

    #region イベント引数
    /// <summary>
    /// 再生パネルの操作要素のイベント引数
    /// </summary>
    public class PlayCtlElemEventArg : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="controlCode">制御コード</param>
        /// <param name="syncMode">タブ (0:単独再生 1:同期再生)</param>
        public PlayCtlElemEventArg(short controlCode, int syncMode)
        {
            this.controlCode = controlCode;
            SyncMode = syncMode;
        }

        /// <summary>制御コード</summary>
        public short controlCode { get; private set; }

        /// <summary>押したタブ (0:単独再生 1:同期再生)</summary>
        public int SyncMode { get; private set; }
    }

    /// <summary>
    /// 再生速度の段階指定のイベント引数
    /// </summary>
    public class STEPSETArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="controlCode">制御コード（早送り / 早戻し）</param>
        /// <param name="step">速度の段階</param>
        public STEPSETArgs(short controlCode, int step)
        {
            this.controlCode = controlCode;
            Step = step;
        }

        /// <summary>制御コード（早送り / 早戻し）</summary>
        public short controlCode { get; private set; }

        /// <summary>速度の段階</summary>
        public int Step { get; private set; }
    }
    #endregion
}
