/*
 * Hosts a stack of alarm popups, newest on top and at most five, in the bottom-right corner of
 * TargetScreen, and sounds a repeating system beep for each new alarm. Both Update overloads build
 * a UCFacePopup and pass it to AddPopup. AddPopup checks the registry switch, routes the popup's
 * buttons to this window's own events, trims the stack, places the window and restarts the buzzer.
 * Buzzer settings must arrive through UpdateAlarmSoundSetting first; until then no sound plays.
 * Closing the last popup, or calling AllPopupClose, clears the stack, stops the buzzer and hides
 * the window.
 */
using System;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ASM970.Lib.Alarm;
using ASM970.Lib.RegistryAccess;
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;

namespace ASM970.control.GUI.FMPanel.FaceMatching
{
    /// <summary>
    /// アラームのポップアップ（新しいものが上、対象画面の右下に出す）。アラームごとにブザーを鳴らす
    /// </summary>
    public partial class FacePopupWindow : ucDateTimeContainWindow
    {
        #region 定数
        /// <summary>同時に出すポップアップの数（超えたら古いものを閉じる）</summary>
        private const int MaxPopups = 5;
        #endregion

        #region フィールド
        /// <summary>アラーム設定（ブザー）。Window1 が同じインスタンスを更新する</summary>
        private AlarmSettingData m_AlmSetData;

        /// <summary>ブザーの周期タイマー（1秒）</summary>
        private readonly DispatcherTimer m_Buzzer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>ブザーを止める時刻</summary>
        private DateTime m_BuzzerEnd;
        #endregion

        #region イベント
        /// <summary>ポップアップの再生・ライブボタン</summary>
        public event VideoControlEventHandler VideoControl;

        /// <summary>ポップアップの「アラームリストへ」ボタン</summary>
        public event EventHandler AlarmListButtonClick;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FacePopupWindow()
        {
            InitializeComponent();
            // One handler serves the window's lifetime; each AddPopup only moves m_BuzzerEnd and
            // starts the timer.
            m_Buzzer.Tick += new EventHandler(m_Buzzer_Tick);
        }

        #region プロパティ
        /// <summary>ポップアップを出す画面（ピクセル）</summary>
        public System.Drawing.Rectangle TargetScreen { get; set; }

        /// <summary>最新のポップアップ</summary>
        private UCFacePopup Latest
        {
            // Index 0 is the newest because AddPopup always inserts at the front.
            get { return stk_Popups.Children.OfType<UCFacePopup>().FirstOrDefault(); }
        }

        /// <summary>最新のポップアップの表示の種類</summary>
        public UCFacePopup.DispModeType DispMode
        {
            // With no popup open, Alarm is reported.
            get { return Latest == null ? UCFacePopup.DispModeType.Alarm : Latest.DispMode; }
        }

        /// <summary>最新のポップアップのカメラ（無い場合は null）</summary>
        public Camera CameraData
        {
            get { return Latest == null ? null : Latest.CameraData; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// アラーム設定（ブザー）を受け取る
        /// </summary>
        public void UpdateAlarmSoundSetting(AlarmSettingData almSetData)
        {
            // The reference is kept, not copied, so later changes made to the same object take
            // effect at the next alarm.
            m_AlmSetData = almSetData;
        }

        /// <summary>
        /// 顔照合アラームのポップアップを出す
        /// </summary>
        public void Update(UCFaceMatchingBase.AlarmNoticeEventArgs e)
        {
            AddPopup(new UCFacePopup(e, DateTimeFormat));
        }

        /// <summary>
        /// コントローラのアラームのポップアップを出す
        /// </summary>
        public void Update(UCFaceMatchingBase.AlarmPopupEventArgs e)
        {
            AddPopup(new UCFacePopup(e, DateTimeFormat));
        }

        /// <summary>
        /// ポップアップを全て閉じる
        /// </summary>
        public void AllPopupClose()
        {
            stk_Popups.Children.Clear();
            // Stops the buzzer even if its end time is still ahead, including the endless mode 2.
            m_Buzzer.Stop();
            Hide();
        }

        /// <summary>
        /// ポップアップを先頭に加えて表示し、ブザーを鳴らす（レジストリ Alarm\PopupDisp が 0 なら出さない）
        /// </summary>
        private void AddPopup(UCFacePopup popup)
        {
            // When PopupDisp is 0 the alarm gets neither a popup nor a buzzer, because this return
            // skips both.
            if (new ClsRegAccess().getRegData(@"SOFTWARE\Lorvolin\ASM970\Alarm", "PopupDisp", 1, 0, 1) == 0)
            {
                return;
            }
            popup.VideoControl += new VideoControlEventHandler(popup_VideoControl);
            popup.AlarmListButtonClick += new EventHandler(popup_AlarmListButtonClick);
            popup.CloseButtonClick += new EventHandler(popup_CloseButtonClick);
            // Inserting at 0 puts the newest popup at the top of the stack.
            stk_Popups.Children.Insert(0, popup);
            while (stk_Popups.Children.Count > MaxPopups)
            {
                // Removing at index MaxPopups drops the oldest: with five shown, a sixth pushes
                // the one now at index 5 out.
                stk_Popups.Children.RemoveAt(MaxPopups);
            }

            Show();
            // UpdateLayout makes ActualWidth and ActualHeight reflect the new stack before they
            // are used to place the window.
            UpdateLayout();
            // 対象画面の右下に置く（画面はピクセルなので WPF の単位に直す）
            Matrix toWpf = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point corner = toWpf.Transform(new Point(TargetScreen.Right, TargetScreen.Bottom));
            // Subtracting the window's own size lines up its bottom-right corner with the
            // screen's.
            Left = corner.X - ActualWidth;
            Top = corner.Y - ActualHeight;

            // ブザー 0:鳴らさない 1:BuzzerTime 秒 2:ポップアップを閉じるまで
            int mode = m_AlmSetData == null ? 0 : m_AlmSetData.BuzzerMode;
            if (mode != 0)
            {
                // Each new alarm resets the end time. Mode 1 with BuzzerTime 10 beeps for about
                // ten seconds from now. Mode 2 uses MaxValue, so only stopping the timer ends it.
                m_BuzzerEnd = mode == 1 ? DateTime.Now.AddSeconds(m_AlmSetData.BuzzerTime) : DateTime.MaxValue;
                // Played at once because the timer's first tick comes a second later.
                SystemSounds.Exclamation.Play();
                m_Buzzer.Start();
            }
        }

        /// <summary>
        /// ブザーを鳴らし続ける
        /// </summary>
        private void m_Buzzer_Tick(object sender, EventArgs e)
        {
            // Checked on each tick, so the last beep falls within about a second of m_BuzzerEnd.
            if (DateTime.Now >= m_BuzzerEnd)
            {
                m_Buzzer.Stop();
                return;
            }
            SystemSounds.Exclamation.Play();
        }

        /// <summary>
        /// ポップアップの再生・ライブボタン
        /// </summary>
        private void popup_VideoControl(object sender, clsVideoControlEventArgs e)
        {
            if (VideoControl != null)
            {
                // Re-raised with this window as sender, so subscribers need not track the
                // individual popups.
                VideoControl(this, e);
            }
        }

        /// <summary>
        /// ポップアップの「アラームリストへ」ボタン
        /// </summary>
        private void popup_AlarmListButtonClick(object sender, EventArgs e)
        {
            if (AlarmListButtonClick != null)
            {
                AlarmListButtonClick(this, e);
            }
        }

        /// <summary>
        /// ポップアップの閉じるボタン：そのポップアップを閉じる（最後の1つならウィンドウも）
        /// </summary>
        private void popup_CloseButtonClick(object sender, EventArgs e)
        {
            // The cast holds because AddPopup attaches this handler only to UCFacePopup instances.
            stk_Popups.Children.Remove((UCFacePopup)sender);
            if (stk_Popups.Children.Count == 0)
            {
                // With the last popup gone, AllPopupClose also stops the buzzer and hides the
                // window; while other popups remain, the buzzer carries on.
                AllPopupClose();
            }
        }
        #endregion
    }
}
