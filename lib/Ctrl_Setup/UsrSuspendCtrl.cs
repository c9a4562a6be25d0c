/*
 * Shows one check box per active alarm for its disarmed (suspended) state, plus Arm all and Disarm
 * all buttons. Alarm lists arrive through AddAlarmList, which copies each list and redraws it on
 * the UI thread. The user's clicks are kept in m_Pending by alarm ID, so a redraw from a newer
 * list keeps them. Submitting compares the pending choices with the received states, resets, and
 * raises MySubmitClick with a control code for each alarm that actually changes. The two all
 * buttons only raise MyClick with a message text and change nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASM970.Lib.Alarm;
using ASM970.Lib.Common;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// アラーム警戒/解除画面：発生中のアラーム毎の留保（解除）チェックと、全警戒・全解除ボタン。
    /// 登録で変更したアラームの制御コード（留保:SUSPEND、警戒:ARMED）の一覧を MySubmitClick で通知する
    /// </summary>
    public class UsrSuspendCtrl : UserControl
    {
        #region 変数
        /// <summary>アラームの一覧表示</summary>
        private readonly StackPanel m_List = new StackPanel();

        /// <summary>全警戒ボタン</summary>
        private readonly Button m_AllArm = new Button { Content = "Arm all", Width = 100, Margin = new Thickness(5), IsEnabled = false };

        /// <summary>全解除ボタン</summary>
        private readonly Button m_AllDisarm = new Button { Content = "Disarm all", Width = 100, Margin = new Thickness(5), IsEnabled = false };

        /// <summary>最後に受け取ったアラーム一覧</summary>
        private List<AlarmData> m_Alarms = new List<AlarmData>();

        /// <summary>未登録の選択（アラームID → 留保する）</summary>
        private readonly Dictionary<int, bool> m_Pending = new Dictionary<int, bool>();

        /// <summary>アラーム毎の警戒/解除の権限</summary>
        private bool m_ArmDis;
        #endregion

        #region イベント
        /// <summary>
        /// 全警戒（MyMes:"SuspendAllSelect"）・全解除（MyMes:"SuspendAllDisAlarm"）
        /// </summary>
        public event EventHandler<RecvArg> MyClick;

        /// <summary>
        /// 登録（MyAlarmDataList:変更したアラームと制御コード）
        /// </summary>
        public event EventHandler<RecvStructArg> MySubmitClick;
        #endregion

        #region プロパティ
        /// <summary>未登録の変更があるか</summary>
        public bool BlnChgSuspendFlg { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// ボタンと一覧を並べる
        /// </summary>
        public UsrSuspendCtrl()
        {
            m_AllArm.Click += new RoutedEventHandler(m_AllArm_Click);
            m_AllDisarm.Click += new RoutedEventHandler(m_AllDisarm_Click);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(m_AllArm);
            buttons.Children.Add(m_AllDisarm);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            panel.Children.Add(buttons);
            panel.Children.Add(new ScrollViewer { Content = m_List, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 制御PCから通知されたアラームの一覧を表示する
        /// </summary>
        /// <param name="alarm">アラーム</param>
        public void AddAlarmList(ClsAlarm alarm)
        {
            // The source list is locked while it is copied, and later comparison and drawing use
            // only this copy, not alarm.AlarmList.
            lock (alarm.AlarmList)
            {
                m_Alarms = alarm.AlarmList.Select(a => new AlarmData { nAlarmID = a.nAlarmID, nAlarmState = a.nAlarmState, nSourceType = a.nSourceType }).ToList();
            }
            // Dispatcher.Invoke blocks the caller until the list is redrawn on the UI thread that
            // owns m_List.
            Dispatcher.Invoke(showList);
        }

        /// <summary>
        /// 権限を設定する
        /// </summary>
        /// <param name="isALMArmDis">アラーム毎の警戒/解除</param>
        /// <param name="isALMArmDisAll">全警戒/全解除</param>
        public void SetAlarmArmDisarm(bool isALMArmDis, bool isALMArmDisAll)
        {
            m_ArmDis = isALMArmDis;
            m_AllArm.IsEnabled = isALMArmDisAll;
            m_AllDisarm.IsEnabled = isALMArmDisAll;
            // Redrawing applies the new permission at once, because each check box takes IsEnabled
            // from m_ArmDis when it is built.
            showList();
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void SuspSubmitClick()
        {
            opeSubmitSuspendData();
        }

        /// <summary>
        /// 変更したアラームの制御コードを先頭から順に送らせる（変更が無ければ何もしない）
        /// </summary>
        public void opeSubmitSuspendData()
        {
            List<AlarmData> list = new List<AlarmData>();
            foreach (AlarmData alarm in m_Alarms)
            {
                bool suspend;
                // An alarm is sent only if it has a pending choice that differs from its received
                // state; checking and then unchecking an armed alarm leaves false against false,
                // so nothing is sent.
                if (m_Pending.TryGetValue(alarm.nAlarmID, out suspend) && suspend != (alarm.nAlarmState == (short)AlarmStatus.Suspended))
                {
                    // The outgoing entry carries the control code in nAlarmState, not a status.
                    list.Add(new AlarmData { nAlarmID = alarm.nAlarmID, nAlarmState = (short)(suspend ? AlarmControl.SUSPEND : AlarmControl.ARMED), nSourceType = alarm.nSourceType });
                }
            }
            // The reset runs before the event, so pending choices and the change flag are cleared
            // even when nothing is sent, and the list is redrawn from the received states.
            SuspResetClick();
            if (list.Count > 0)
            {
                if (MySubmitClick != null)
                {
                    MySubmitClick(this, new RecvStructArg(EventArgs.Empty, list));
                }
            }
        }

        /// <summary>
        /// リセット（選択を捨てて受け取った状態に戻す）
        /// </summary>
        public void SuspResetClick()
        {
            m_Pending.Clear();
            BlnChgSuspendFlg = false;
            showList();
        }

        /// <summary>
        /// アラーム毎のチェック（留保中か、未登録の選択）を並べる
        /// </summary>
        private void showList()
        {
            m_List.Children.Clear();
            foreach (AlarmData alarm in m_Alarms)
            {
                int id = alarm.nAlarmID;
                bool suspend;
                // A pending choice overrides the received state, so an unsubmitted click stays
                // shown across redraws.
                if (!m_Pending.TryGetValue(id, out suspend))
                {
                    suspend = (alarm.nAlarmState == (short)AlarmStatus.Suspended);
                }
                // The caption shows the received state cast to AlarmStatus while the check shows
                // the choice, so the two can differ until submission.
                CheckBox check = new CheckBox
                {
                    Content = "Alarm " + id.ToString() + " (" + ((AlarmStatus)alarm.nAlarmState).ToString() + ") disarmed",
                    IsChecked = suspend,
                    IsEnabled = m_ArmDis,
                    Margin = new Thickness(5),
                    Tag = id,
                };
                check.Click += new RoutedEventHandler(check_Click);
                m_List.Children.Add(check);
            }
        }

        /// <summary>
        /// 全警戒ボタン
        /// </summary>
        private void m_AllArm_Click(object sender, RoutedEventArgs e)
        {
            if (MyClick != null)
            {
                MyClick(this, new RecvArg(EventArgs.Empty, "SuspendAllSelect"));
            }
        }

        /// <summary>
        /// 全解除ボタン
        /// </summary>
        private void m_AllDisarm_Click(object sender, RoutedEventArgs e)
        {
            if (MyClick != null)
            {
                MyClick(this, new RecvArg(EventArgs.Empty, "SuspendAllDisAlarm"));
            }
        }

        /// <summary>
        /// アラームのチェック（Tag がアラームID）：未登録の選択にする
        /// </summary>
        private void check_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            // The choice is stored even when it equals the received state, and submission filters
            // such entries out.
            m_Pending[(int)check.Tag] = (check.IsChecked == true);
            // The flag becomes true on any click, even one that restores the received state; only
            // submit or reset clears it.
            BlnChgSuspendFlg = true;
        }
        #endregion
    }
}
