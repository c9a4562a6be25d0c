/*
 * Keeps the list of currently active alarms in step with state reports: each setAlarmState call
 * walks the reported entries in order and updates, appends or removes AlarmData items in AlarmList
 * under a lock on the list itself.
 */
using System.Collections.Generic;

namespace ASM970.Lib.Alarm
{
    /// <summary>
    /// アラームコントローラ：制御PCから通知されたアラームの現在の一覧を保持する
    /// </summary>
    public class ClsAlarm
    {
        #region 定数
        /// <summary>
        /// アラーム処理選択肢の番号から制御コードへの変換表
        /// （0:解除 1:処置 2:留保 3:動作）
        /// </summary>
        public static readonly short[] AlarmAckControl =
        {
            (short)AlarmControl.RELEASE,
            (short)AlarmControl.ACK,
            (short)AlarmControl.SUSPEND,
            (short)AlarmControl.ARMED,
        };
        #endregion

        #region プロパティ
        /// <summary>
        /// 発生中のアラーム一覧（通知順、nAlarmState は AlarmStatus）
        /// </summary>
        public List<AlarmData> AlarmList { get; } = new List<AlarmData>();
        #endregion

        #region メソッド
        /// <summary>
        /// 通知されたアラーム状態を一覧へ反映する。
        /// 既知のIDは状態と発生元を更新し、新しいIDは末尾へ追加し、解除済み(0)のIDは一覧から除く
        /// </summary>
        /// <param name="alarmIDs">アラームID</param>
        /// <param name="alarmStates">アラーム状態</param>
        /// <param name="sourceTypes">発生元種別</param>
        public void setAlarmState(int[] alarmIDs, short[] alarmStates, short[] sourceTypes)
        {
            // The lock is the list object itself, so other code that enumerates AlarmList has to
            // lock the same object to avoid seeing a half-applied report.
            lock (AlarmList)
            {
                // alarmStates and sourceTypes are indexed by i, so both must be at least as long
                // as alarmIDs; an ID repeated in one report is applied in order, so its last entry
                // wins.
                for (int i = 0; i < alarmIDs.Length; i++)
                {
                    int id = alarmIDs[i];
                    AlarmData item = AlarmList.Find(a => a.nAlarmID == id);
                    if (alarmStates[i] == (short)AlarmStatus.Released)
                    {
                        // For an ID not in the list, item is null and Remove does nothing, so a
                        // release of an unknown alarm is ignored.
                        AlarmList.Remove(item);
                        continue;
                    }
                    if (item == null)
                    {
                        item = new AlarmData { nAlarmID = id };
                        AlarmList.Add(item);
                    }
                    item.nAlarmState = alarmStates[i];
                    item.nSourceType = sourceTypes[i];
                }
            }
        }
        #endregion
    }
}
