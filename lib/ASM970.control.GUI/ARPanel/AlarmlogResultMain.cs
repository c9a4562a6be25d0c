using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.ARPanel
{
    /// <summary>
    /// アラームログ検索の結果一覧（ClsAlarmlog の結果：日時,ユニットID,アラームID,状態,発生元種別,表示名）
    /// </summary>
    public class AlarmlogResultMain : ResultListPanel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AlarmlogResultMain()
            : base(new[] { "Date/Time", "Unit", "Alarm ID", "Status", "Source type", "Name" }, 0)
        {
        }
    }
}
