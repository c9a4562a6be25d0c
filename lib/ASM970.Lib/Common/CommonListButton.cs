using System.Windows.Controls;

namespace ASM970.Lib.Common
{
    /// <summary>
    /// シーケンス一覧のボタン（押されたシーケンスを示す）
    /// </summary>
    public class CommonListButton : Button
    {
        /// <summary>
        /// シーケンス種別
        /// </summary>
        public int SeqType { get; set; }

        /// <summary>
        /// エリアID
        /// </summary>
        public int AreaID { get; set; }

        /// <summary>
        /// シーケンスID
        /// </summary>
        public int SeqID { get; set; }

        /// <summary>
        /// ユニットID
        /// </summary>
        public int UnitID { get; set; }
    }
}
