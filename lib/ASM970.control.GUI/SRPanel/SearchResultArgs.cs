using System;

namespace ASM970.control.GUI.SRPanel
{
    /// <summary>
    /// 録画検索結果の行が選ばれた・再生を求められた
    /// </summary>
    public class SearchResultEventArgs : EventArgs
    {
        /// <summary>カメラID</summary>
        public string cameraId { get; set; }

        /// <summary>0:行の選択（status 1:選んだ 2:選択を外した） 1:再生（ダブルクリック）</summary>
        public int clickType { get; set; }

        /// <summary>選択の状態（clickType 0 の時）</summary>
        public int status { get; set; }

        /// <summary>録画の開始日時</summary>
        public DateTime startDate { get; set; }

        /// <summary>夏時間として再生するか（1:する。結果の行に夏時間の印は無いので常に0）</summary>
        public int dst { get; set; }
    }

    /// <summary>
    /// 結果一覧からメッセージ欄への知らせ
    /// </summary>
    public class MessageNotificationArgs : EventArgs
    {
        /// <summary>メッセージ</summary>
        public string Message { get; set; }
    }
}
