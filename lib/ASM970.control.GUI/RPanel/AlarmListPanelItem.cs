/*
 * Builds one alarm row as a bordered layout, with the text on the left and the operation buttons
 * docked at the right. The row never acts on an alarm itself. Every click becomes an operation
 * name, which is passed with the row to the callback given at construction, so the owner decides
 * what happens. MINE is held by reference and the ID properties read it live, but the visible text
 * changes only when Refresh is called. IsSelectd is the row's only visual state: it sets the
 * background and whether the delete button can be used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ASM970.control.GUI.RPanel
{
    /// <summary>
    /// アラーム一覧の1行：発生日時・表示名・状態と、再生・ライブ・処置・解除・削除のボタン。
    /// 行のクリックは選択。ボタンは作った一覧（UsrCtrlRightPanelMain）に操作名で知らせる
    /// </summary>
    public class AlarmListPanelItem : Border
    {
        #region メンバ
        /// <summary>操作を知らせる先（行, 操作名）</summary>
        private readonly Action<AlarmListPanelItem, string> m_OnClick;
        /// <summary>文字表示</summary>
        private readonly TextBlock m_Text = new TextBlock { Margin = new Thickness(2, 0, 4, 0) };
        /// <summary>再生ボタン</summary>
        private readonly Button m_Play = new Button { Content = "Play" };
        /// <summary>削除ボタン（選択中だけ）</summary>
        private readonly Button m_Delete = new Button { Content = "Delete", IsEnabled = false };
        /// <summary>選択中か</summary>
        private bool m_IsSelected;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="alarm">アラーム</param>
        /// <param name="onClick">操作を知らせる先（Play / Live / Ack / Reset / Release / Select）</param>
        public AlarmListPanelItem(AlarmSt alarm, Action<AlarmListPanelItem, string> onClick)
        {
            // MINE stays the same object, so the owner can change its state later and the next
            // Refresh will show the change.
            MINE = alarm;
            m_OnClick = onClick;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(0, 0, 0, 1);
            Background = Brushes.White;

            // The button strip is added to the dock first and docked right, so m_Text, added last,
            // fills the remaining width.
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(buttons, Dock.Right);
            buttons.Children.Add(m_Play);
            // Live, Ack and Reset carry their operation name in Tag and share one handler. Play
            // and Delete have their own handlers because Play's visibility and Delete's enabled
            // state are changed elsewhere in this class.
            buttons.Children.Add(button("Live", "Live"));
            buttons.Children.Add(button("Ack", "Ack"));
            buttons.Children.Add(button("Reset", "Reset"));
            buttons.Children.Add(m_Delete);
            m_Play.Click += new RoutedEventHandler(m_Play_Click);
            m_Delete.Click += new RoutedEventHandler(m_Delete_Click);

            DockPanel dock = new DockPanel();
            dock.Children.Add(buttons);
            dock.Children.Add(m_Text);
            Child = dock;
            // A click on the row background reports Select. The row does not mark itself selected;
            // that waits until the owner sets IsSelectd.
            MouseLeftButtonUp += new MouseButtonEventHandler(AlarmListPanelItem_MouseLeftButtonUp);
        }
        #endregion

        #region プロパティ
        /// <summary>この行のアラーム</summary>
        public AlarmSt MINE { get; private set; }

        /// <summary>アラームID</summary>
        public int AlarmID
        {
            get { return MINE.AlarmID; }
        }

        /// <summary>発生元機器の論理ID</summary>
        public int SrcLID
        {
            get { return MINE.AlarmSrcID; }
        }

        /// <summary>発生元機器の種別</summary>
        public int SrcDevType
        {
            get { return MINE.srcDevType; }
        }

        /// <summary>発生元種別</summary>
        public int SrcType
        {
            get { return MINE.srcType; }
        }

        /// <summary>発生日時の表示（アラームの日時形式、'/' と ':' 区切り）</summary>
        public string Dt_Text { get; private set; }

        /// <summary>選択中（実行中）のアラームか</summary>
        public bool IsSelectd
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                // Selected rows are light sky blue and all others white, so the selected state is
                // always visible at a glance.
                Background = value ? Brushes.LightSkyBlue : Brushes.White;
                // Delete is usable only while the row is selected.
                m_Delete.IsEnabled = value;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 表示を更新する
        /// </summary>
        /// <param name="pattern">日時の形式</param>
        /// <param name="canPlay">録画を再生できるか（再生ボタンを出す）</param>
        public void Refresh(string pattern, bool canPlay)
        {
            // Dt_Text is kept so that the owner can read the shown time back with the same
            // pattern.
            Dt_Text = DayTimeFormat.Format(MINE.Dt, pattern);
            // The status number is shown as its AlarmStatus name; a value without a name prints as
            // the number.
            m_Text.Text = Dt_Text + "  " + MINE.Display + "  " + ((ASM970.Lib.Alarm.AlarmStatus)MINE.AlarmState).ToString();
            // Collapsed rather than Hidden, so no gap is left where Play would be.
            m_Play.Visibility = canPlay ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 操作ボタンを作る
        /// </summary>
        private Button button(string text, string operation)
        {
            Button btn = new Button { Content = text, Tag = operation };
            btn.Click += new RoutedEventHandler(btn_Click);
            return btn;
        }

        #endregion

        #region イベントハンドラ
        /// <summary>
        /// 再生ボタン：Play を知らせる
        /// </summary>
        private void m_Play_Click(object sender, RoutedEventArgs e)
        {
            m_OnClick(this, "Play");
        }

        /// <summary>
        /// 削除ボタン：Release を知らせる
        /// </summary>
        private void m_Delete_Click(object sender, RoutedEventArgs e)
        {
            // The Delete button reports the operation name Release, not Delete.
            m_OnClick(this, "Release");
        }

        /// <summary>
        /// 行のクリック：Select を知らせる
        /// </summary>
        private void AlarmListPanelItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_OnClick(this, "Select");
        }

        /// <summary>
        /// 操作ボタン：ボタンの操作名を知らせる
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // button() sets Tag to the operation string, so this cast holds for every button made
            // there.
            m_OnClick(this, (string)((Button)sender).Tag);
        }
        #endregion
    }
}
