namespace ASM970.control.GUI.GroupSeqPanel
{
    /// <summary>
    /// グループシーケンスの操作パネル：ツアーの操作パネルと同じ作りで、種別 GROUP のシーケンスを示し、操作ボタンを知らせる
    /// </summary>
    public class GroupSeqPanel : TourSeqPanel.TourSeqPanel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GroupSeqPanel() : base((int)Lib.Common.SeqType.GROUP, "Group ")
        {
        }
    }
}
