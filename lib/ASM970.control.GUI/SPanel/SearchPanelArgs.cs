using System;
using System.Collections.Generic;
using ASM970.Lib.ipropsapi;

namespace ASM970.control.GUI.SPanel
{
    /// <summary>
    /// 録画検索の条件（検索ボタン）
    /// </summary>
    public class onSearchEventArg : EventArgs
    {
        /// <summary>カメラごとの検索条件</summary>
        public List<SearchInfo> myList { get; set; }

        /// <summary>検索するカメラのユニットID（最初に選んだカメラのもの）</summary>
        public short UnitID { get; set; }
    }

    /// <summary>
    /// アラームログ検索のアラーム（ユニットとアラームID）
    /// </summary>
    public class globalAlarmid
    {
        /// <summary>アラームの論理ID</summary>
        public int alarmid { get; set; }

        /// <summary>ユニットID</summary>
        public int unit_id { get; set; }
    }

    /// <summary>
    /// アラームログ検索の条件（検索ボタン）
    /// </summary>
    public class onAlarmlogEventArg : EventArgs
    {
        /// <summary>選んだアラーム（一覧の順）</summary>
        public List<globalAlarmid> alarmid { get; set; }

        /// <summary>開始日時</summary>
        public DateTime startTime { get; set; }

        /// <summary>終了日時</summary>
        public DateTime endTime { get; set; }
    }

    /// <summary>
    /// 操作ログ検索の条件（検索ボタン）。一覧が空ならその条件では絞らない
    /// </summary>
    public class onOperationlogEventArg : EventArgs
    {
        /// <summary>操作種別（操作ログの種別名、例 "AlmPanel"）</summary>
        public List<string> opetypelist { get; set; }

        /// <summary>操作者</summary>
        public List<string> operatorlist { get; set; }

        /// <summary>クライアント（コンピュータ名）</summary>
        public List<string> clientlist { get; set; }

        /// <summary>開始日時</summary>
        public DateTime startTime { get; set; }

        /// <summary>終了日時</summary>
        public DateTime endTime { get; set; }
    }

    /// <summary>
    /// 検索種別タブが変わった
    /// </summary>
    public class onSearchTypeTagEventArg : EventArgs
    {
        /// <summary>アラームログ検索</summary>
        public bool isAlarmLog { get; set; }

        /// <summary>操作ログ検索</summary>
        public bool isOpeLog { get; set; }
    }

    /// <summary>
    /// 結果一覧の表示・非表示ボタン（今の検索種別の結果一覧）
    /// </summary>
    public class VisibleChangeArgs : EventArgs
    {
        /// <summary>アラームログ検索</summary>
        public bool IsAlarmlog { get; set; }

        /// <summary>操作ログ検索</summary>
        public bool IsOpelog { get; set; }

        /// <summary>結果一覧を表示する</summary>
        public bool IsResultVisible { get; set; }
    }
}
