using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.ORPanel
{
    /// <summary>
    /// 操作ログ検索の結果一覧（ClsOpeLogSearch の結果：日時,ユニットID,クライアント,操作者,操作種別,操作,対象,結果）
    /// </summary>
    public class OperationlogResultMain : ResultListPanel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OperationlogResultMain()
            : base(new[] { "Date/Time", "Unit", "Client", "Operator", "Type", "Operation", "Target", "Result" }, 0)
        {
        }
    }
}
