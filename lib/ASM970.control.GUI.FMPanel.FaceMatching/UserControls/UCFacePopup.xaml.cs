/*
 * Builds one alarm popup in two forms: a face-matching alarm that shows the captured and
 * registered face images, or a controller alarm with the face panel collapsed. Both public
 * constructors chain to the private shared constructor first. That means InitializeComponent has
 * already run and m_Time is set before they fill the title, time and source texts. The play and
 * live buttons appear only when both a camera and popup info are present, so their click handlers
 * can read CameraData without a null check. Button clicks are handed to the owner through events
 * rather than acted on here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;
using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.FMPanel.FaceMatching.UserControls
{
    /// <summary>
    /// アラーム1件のポップアップ（顔照合アラーム、またはコントローラのアラーム）
    /// </summary>
    public partial class UCFacePopup : UserControl
    {
        /// <summary>
        /// 表示の種類
        /// </summary>
        public enum DispModeType
        {
            /// <summary>コントローラのアラーム</summary>
            Alarm,
            /// <summary>顔照合アラーム（捉えた顔と登録顔）</summary>
            FaceMatching,
        }

        #region フィールド
        /// <summary>再生する日時</summary>
        private readonly DateTime m_Time;
        #endregion

        #region イベント
        /// <summary>再生・ライブボタン</summary>
        internal event VideoControlEventHandler VideoControl;

        /// <summary>「アラームリストへ」ボタン</summary>
        internal event EventHandler AlarmListButtonClick;

        /// <summary>閉じるボタン</summary>
        internal event EventHandler CloseButtonClick;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 顔照合アラームのポップアップ
        /// </summary>
        internal UCFacePopup(UCFaceMatchingBase.AlarmNoticeEventArgs e, ResultFormat format)
            : this(DispModeType.FaceMatching, e.CameraData, e.PopupInfo, e.AlarmData.Time)
        {
            txt_Title.Text = e.AlarmData.Name;
            txt_Time.Text = format.Show(m_Time);
            // A missing camera leaves the source text empty instead of failing.
            txt_Source.Text = e.CameraData == null ? string.Empty : e.CameraData.CamListId.ToString();
            // Either face image becomes null when its URI is empty or not absolute, so that Image
            // simply shows nothing.
            img_Matching.Source = UriImage(e.AlarmData.matchingFaceUri);
            img_Registered.Source = UriImage(e.AlarmData.registeredFaceUri);
        }

        /// <summary>
        /// コントローラのアラームのポップアップ
        /// </summary>
        internal UCFacePopup(UCFaceMatchingBase.AlarmPopupEventArgs e, ResultFormat format)
            : this(DispModeType.Alarm, e.CameraData, e.PopupInfo, e.dt)
        {
            txt_Title.Text = e.display;
            txt_Time.Text = format.Show(m_Time);
            txt_Source.Text = e.srcDevDisplay;
            // Controller alarms carry no face images, so the face area is hidden.
            pnl_Faces.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 共通部分
        /// </summary>
        private UCFacePopup(DispModeType mode, Camera camera, UCFaceMatchingBase.PopupInfo info, DateTime time)
        {
            InitializeComponent();
            DispMode = mode;
            CameraData = camera;
            m_Time = time;
            // Both values must be non-null for either video button to show; when info is null, the
            // short-circuit keeps info.IsPlay and info.IsLive from being read.
            bool hasCamera = camera != null && info != null;
            btn_Play.Visibility = hasCamera && info.IsPlay ? Visibility.Visible : Visibility.Collapsed;
            btn_Live.Visibility = hasCamera && info.IsLive ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region プロパティ
        /// <summary>表示の種類</summary>
        internal DispModeType DispMode { get; }

        /// <summary>アラームのカメラ</summary>
        internal Camera CameraData { get; }
        #endregion

        #region イベント処理
        /// <summary>
        /// 再生：アラーム日時からカメラを再生する
        /// </summary>
        private void btn_Play_Click(object sender, RoutedEventArgs e)
        {
            if (VideoControl != null)
            {
                // Playback starts from the alarm time stored at construction; CameraData is
                // non-null here because this button stays collapsed without a camera.
                VideoControl(this, new clsVideoControlEventArgs(clsVideoControlEventArgs.ControlTypes.PlayBack, CameraData.CamListId, m_Time));
            }
        }

        /// <summary>
        /// ライブ：カメラを選択する
        /// </summary>
        private void btn_Live_Click(object sender, RoutedEventArgs e)
        {
            if (VideoControl != null)
            {
                // Live selection passes the camera list ID with no time.
                VideoControl(this, new clsVideoControlEventArgs(clsVideoControlEventArgs.ControlTypes.CameraSelect, CameraData.CamListId, null));
            }
        }

        /// <summary>
        /// アラームリストへ
        /// </summary>
        private void btn_AlarmList_Click(object sender, RoutedEventArgs e)
        {
            if (AlarmListButtonClick != null)
            {
                AlarmListButtonClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            if (CloseButtonClick != null)
            {
                CloseButtonClick(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// URIの画像（URIが空・不正なら無し）
        /// </summary>
        private static BitmapImage UriImage(string uri)
        {
            Uri u;
            // TryCreate with UriKind.Absolute returns false for null, empty or relative text, so
            // such input yields null instead of an image.
            return Uri.TryCreate(uri, UriKind.Absolute, out u) ? new BitmapImage(u) : null;
        }
    }
}
