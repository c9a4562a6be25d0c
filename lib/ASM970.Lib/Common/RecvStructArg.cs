using System;
using System.Collections.Generic;
using ASM970.Lib.Alarm;

namespace ASM970.Lib.Common
{
    /// <summary>
    /// アラーム一覧を渡すイベントの引数（留保設定画面の登録）
    /// </summary>
    public class RecvStructArg : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="e">元のイベント引数</param>
        /// <param name="myAlarmDataList">アラーム一覧</param>
        public RecvStructArg(EventArgs e, List<AlarmData> myAlarmDataList)
        {
            MyAlarmDataList = myAlarmDataList;
        }

        /// <summary>
        /// アラーム一覧（nAlarmState は送出する制御コード AlarmControl、先頭から順に送る）
        /// </summary>
        public List<AlarmData> MyAlarmDataList { get; set; }
    }
}
