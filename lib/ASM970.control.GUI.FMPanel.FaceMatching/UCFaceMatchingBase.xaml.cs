/*
 * Face-matching panel embedded in the main screen. It logs on to the face-recognition server
 * through an SDK Engine, keeps the selected day's alarm list, and runs face and KnowWho searches
 * on background threads. It raises events that let the host play video, show messages and write
 * operation logs. SetupDataFromXML publishes the Engine as FaceServer.Engine; every other method
 * reads it first and LogOff clears it, so a null Engine means the server is unavailable. Live
 * alarms arrive on a server thread and are moved to the UI thread before touching m_Alarms. Both
 * search kinds share the single m_Searching flag, so only one search runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using ASM970.Lib.Common;
using ASM970.Lib.OperationLog;
using ASM970.Lib.XML;
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;
using ASM970.control.GUI.FMPanel.FaceMatching.Utilitys;
using ASM970.control.GUI.FMPanel.Genetec.Sdk;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;
using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.FMPanel.FaceMatching
{
    /// <summary>
    /// 顔照合パネル（ページ 0:アラーム 1:顔検索 2:KnowWho 3:レポート）。顔認識サーバへは SDK で接続する
    /// </summary>
    public partial class UCFaceMatchingBase : UserControl, IFaceMatchingBase
    {
        #region 入れ子の型
        /// <summary>
        /// 顔照合アラームの通知
        /// </summary>
        public class AlarmNoticeEventArgs : EventArgs
        {
            /// <summary>アラーム</summary>
            public FaceAlarm AlarmData { get; set; }

            /// <summary>アラームのカメラ</summary>
            public Camera CameraData { get; set; }

            /// <summary>ポップアップのボタン（受け手が設定する）</summary>
            public PopupInfo PopupInfo { get; set; }
        }

        /// <summary>
        /// コントローラのアラームをポップアップに出す引数
        /// </summary>
        public class AlarmPopupEventArgs : EventArgs
        {
            /// <summary>アラームのカメラ（カメラ以外は CamListId が 0 または録画装置ID）</summary>
            public Camera CameraData { get; set; }

            /// <summary>ポップアップのボタン</summary>
            public PopupInfo PopupInfo { get; set; }

            /// <summary>アラーム名</summary>
            public string display { get; set; }

            /// <summary>発生元の表示（機器IDとタイトル、または種別名）</summary>
            public string srcDevDisplay { get; set; }

            /// <summary>発生日時</summary>
            public DateTime dt { get; set; }
        }

        /// <summary>
        /// ポップアップに出すボタン
        /// </summary>
        public class PopupInfo
        {
            /// <summary>再生ボタン</summary>
            public bool IsPlay { get; set; }

            /// <summary>ライブボタン</summary>
            public bool IsLive { get; set; }
        }
        #endregion

        #region フィールド
        /// <summary>アラーム一覧</summary>
        private readonly FaceAlarmList m_Alarms = new FaceAlarmList();

        /// <summary>顔検索の結果</summary>
        private List<FaceAlarm> m_SearchResults = new List<FaceAlarm>();

        /// <summary>顔検索の基準日時</summary>
        private DateTime m_SearchTime;

        /// <summary>SetFaceData の設定値（レジストリ FaceMatching）</summary>
        private Dictionary<string, int> m_FaceData = new Dictionary<string, int>();

        /// <summary>日時の表示</summary>
        private readonly ResultFormat m_Format = new ResultFormat();

        /// <summary>開始ページ</summary>
        private int m_StartPage;

        /// <summary>検索スレッド実行中</summary>
        private volatile bool m_Searching;
        #endregion

        #region イベント
        /// <summary>再生・ライブボタン</summary>
        public event VideoControlEventHandler VideoControl;

        /// <summary>顔照合アラームが届いた</summary>
        public event EventHandler<AlarmNoticeEventArgs> FaceMatchingAlarmEvent;

        /// <summary>メッセージ表示（sender がメッセージ文字列）</summary>
        public event EventHandler onMsgDisplay;

        /// <summary>操作ログ（ページを開いた。sender が object[]{ OpeType.FaceMon, ページ名 }）</summary>
        public event EventHandler onOpeLogWrite;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UCFaceMatchingBase()
        {
            InitializeComponent();
            dp_Day.SelectedDate = DateTime.Today;
        }

        #region プロパティ
        /// <summary>XMLサーバ情報</summary>
        public XMLServerInfo XMLSververInfo { get; set; }

        /// <summary>アラームが届いたらアラームページに切り替える（主画面が見る）</summary>
        public bool AlarmAutoChange { get; set; }

        /// <summary>表示のたびに最新のアラーム一覧を取得する</summary>
        public bool GetLatestAlarm { get; set; }

        /// <summary>アラーム削除時に確認する</summary>
        public bool ConfirmAlmDel { get; set; }

        /// <summary>削除したアラームを読み直しても戻さない</summary>
        public bool IsAlarmDeletePerfectry { get; set; }

        /// <summary>操作ログ開始パラメータ</summary>
        public string OpeLogStartUpParameter { get; set; }

        /// <summary>類似度スライダー（顔検索の類似度の下限）を表示する</summary>
        public bool SimilarityVisibled
        {
            get { return pnl_Similarity.Visibility == Visibility.Visible; }
            set { pnl_Similarity.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>レポートページを表示する</summary>
        public bool ReportPageVisibled
        {
            get { return tab_Report.Visibility == Visibility.Visible; }
            set { tab_Report.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>開始ページ（設定するとそのページを開く。無い・隠れたページはアラームページ）</summary>
        public int StartPage
        {
            get { return m_StartPage; }
            set
            {
                m_StartPage = value;
                // An index outside the tab collection falls back to the alarm page, and so does a
                // hidden page: StartPage 3 with ReportPageVisibled false opens page 0. m_StartPage
                // still keeps the requested value.
                TabItem page = value >= 0 && value < tab_Pages.Items.Count ? (TabItem)tab_Pages.Items[value] : tab_Alarm;
                (page.Visibility == Visibility.Visible ? page : tab_Alarm).IsSelected = true;
            }
        }

        /// <summary>サムネイルの大きさ（1～5、ThumbSize1～5 のピクセル）</summary>
        public int ThumbSlideValue
        {
            // The slider value is truncated to int; ApplyThumbSize uses it to pick one of the
            // ThumbSize1 to ThumbSize5 keys.
            get { return (int)sld_Thumb.Value; }
        }

        /// <summary>顔認識サーバに接続していて KnowWho 検索ができる</summary>
        public bool IsKnowWhoServerEnabled
        {
            // Non-null only between a successful LogOn in SetupDataFromXML and the next LogOff.
            get { return FaceServer.Engine != null; }
        }

        /// <summary>顔検索・KnowWho検索の実行中</summary>
        public bool IsSearchTheadStarting
        {
            get { return m_Searching; }
        }
        #endregion

        #region 設定
        /// <summary>
        /// 言語を指定する
        /// </summary>
        public void SetCulture(int langType)
        {
            m_Format.SetCulture(langType);
            // The panel's WPF Language follows the same culture, so bindings inside the panel
            // format by it.
            Language = XmlLanguage.GetLanguage(m_Format.Culture.IetfLanguageTag);
            // List times are turned into strings when the lists are built, so the lists must be
            // rebuilt for the new culture to show.
            ShowLists();
        }

        /// <summary>
        /// 一覧の日時の表示書式を指定する
        /// </summary>
        public void SetDayFormat(int dayType, int timeType)
        {
            m_Format.DayFormat = dayType;
            m_Format.TimeFormat = timeType;
            ShowLists();
        }

        /// <summary>
        /// レジストリ FaceMatching の設定値を受け取る（渡された辞書は後で消されるので複製する）
        /// </summary>
        public void SetFaceData(Dictionary<string, int> setting)
        {
            // The copy keeps these settings intact when the caller later clears its own
            // dictionary.
            m_FaceData = new Dictionary<string, int>(setting);
            // Keys absent from the registry data fall back to defaults: a missing
            // DisplayFaceMaxNum gives 100 alarms.
            m_Alarms.MaxCount = FaceData("DisplayFaceMaxNum", 100);
            FaceServer.JpegQuality = FaceData("JpegQuality", 100);
            sld_Similarity.Value = FaceData("SimSrhDefValue", 104);
            sld_Thumb.Value = FaceData("ThumbSizePresentValue", 1);
            // Called directly because assigning an unchanged slider value raises no ValueChanged,
            // which would leave the ThumbSize resource unset.
            ApplyThumbSize();
            // The new MaxCount only affects later Reload and Add calls; ShowLists redraws the
            // current items as they are.
            ShowLists();
        }

        /// <summary>
        /// XMLサーバ情報から顔認識サーバ（自ユニットのメインサーバ）に接続する。顔照合が無効なら接続しない
        /// </summary>
        public void SetupDataFromXML()
        {
            // Logs off any earlier connection first, so calling this again does not leave two
            // engines subscribed to engine_AlarmReceived.
            LogOff();
            if (XMLSververInfo == null || !XMLSververInfo.IsFaceMatchingControl)
            {
                return;
            }
            Engine engine = new Engine();
            // On failure, FaceServer.Engine stays null after the LogOff above, so every feature
            // that needs the server reports it as unavailable.
            if (!engine.LogOn(XMLSververInfo.MainIPA))
            {
                MsgDisplay("Cannot connect to the face-recognition server.");
                return;
            }
            engine.AlarmReceived += new EventHandler<FaceAlarm>(engine_AlarmReceived);
            // Published only after LogOn succeeds and the alarm handler is attached, so no method
            // sees an engine that failed to connect.
            FaceServer.Engine = engine;
            FaceServer.CanRegist = XMLSververInfo.IsFaceRegControl;
        }
        #endregion

        #region 表示
        /// <summary>
        /// カレンダーを今日にする（日が変われば一覧を読み直す）
        /// </summary>
        public void InitCalendar()
        {
            dp_Day.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// カレンダーの日のアラーム一覧をサーバから取得する
        /// </summary>
        public void AlarmListInit()
        {
            // Read once into a local, so the null check and the query use the same engine.
            Engine engine = FaceServer.Engine;
            if (engine == null)
            {
                return;
            }
            // The query covers the selected day from midnight to the next midnight, for example 5
            // March 00:00 to 6 March 00:00.
            DateTime day = dp_Day.SelectedDate ?? DateTime.Today;
            try
            {
                m_Alarms.Reload(engine.QueryAlarms(day, day.AddDays(1)));
            }
            catch (Exception ex)
            {
                ExceptionAfterProc.AfterProc(ex);
                MsgDisplay("Cannot get the face-matching alarms: " + ex.Message);
            }
            // Runs even after a failed query; Reload was skipped, so the previous list stays on
            // screen.
            ShowLists();
        }

        /// <summary>
        /// アラームページを開く
        /// </summary>
        public void SelectAlarmTab()
        {
            tab_Alarm.IsSelected = true;
        }

        /// <summary>
        /// 一覧とレポートを表示し直す
        /// </summary>
        private void ShowLists()
        {
            // Each row pairs the alarm with a preformatted time string, so rows show the format in
            // force when ShowLists last ran.
            lv_Alarm.ItemsSource = m_Alarms.Items.Select(a => new { Alarm = a, Time = m_Format.Show(a.Time) }).ToList();
            lv_Search.ItemsSource = m_SearchResults.Select(a => new { Alarm = a, Time = m_Format.Show(a.Time) }).ToList();
            // The report counts only what is in the alarm list, that is, at most MaxCount alarms
            // of the selected day.
            lv_Report.ItemsSource = m_Alarms.CountByCamera();
        }

        /// <summary>
        /// サムネイルの大きさを反映する
        /// </summary>
        private void ApplyThumbSize()
        {
            // The key comes from the slider: value 3 reads ThumbSize3, or 72 pixels if it is
            // absent, stored as a double under the ThumbSize resource key.
            Resources["ThumbSize"] = (double)FaceData("ThumbSize" + ThumbSlideValue, 72);
        }

        /// <summary>
        /// SetFaceData の設定値（無ければ既定値）
        /// </summary>
        private int FaceData(string key, int defaultValue)
        {
            int value;
            return m_FaceData.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// メッセージを主画面に出す
        /// </summary>
        private void MsgDisplay(string message)
        {
            if (onMsgDisplay != null)
            {
                onMsgDisplay(message, EventArgs.Empty);
            }
        }
        #endregion

        #region 顔検索・KnowWho
        /// <summary>
        /// 顔を検索の1に置いて検索する
        /// </summary>
        public void ThisFaceTo1Click(object sender, TimelineIconContextMenuEventArgs e)
        {
            SearchFace(img_Face1, e);
        }

        /// <summary>
        /// 顔を検索の2に置いて検索する
        /// </summary>
        public void ThisFaceTo2Click(object sender, TimelineIconContextMenuEventArgs e)
        {
            SearchFace(img_Face2, e);
        }

        /// <summary>
        /// KnowWho：顔の人物を登録済みの人物から探す
        /// </summary>
        /// <param name="img">顔を含む画像</param>
        /// <param name="opeNo">画像の出所（5:サムネイル 6:検出顔 7:登録顔）</param>
        /// <param name="data">画像の中の顔の位置</param>
        public void SetKnowWhoImage(BitmapImage img, int opeNo, UCKnowWhoSearch.KnowWhoData data)
        {
            Engine engine = FaceServer.Engine;
            // Returns quietly while any search runs, before touching the page or the image.
            if (m_Searching)
            {
                return;
            }
            // The crop and display happen before the engine check, so the face still appears on
            // the KnowWho page when the server is down.
            BitmapSource face = FaceImage.Crop(img, data.X, data.Y, data.W, data.H);
            tab_KnowWho.IsSelected = true;
            uc_KnowWho.SetFace(face);
            if (engine == null)
            {
                MsgDisplay("The KnowWho server is not available.");
                return;
            }
            // The JPEG is built on the UI thread and captured by the lambda; only the server call
            // runs on the worker thread.
            byte[] jpeg = FaceImage.ToJpeg(face, FaceServer.JpegQuality);
            RunSearch(() => engine.KnowWho(jpeg), uc_KnowWho.SetResult);
        }

        /// <summary>
        /// 顔を検索の枠に置き、置いてある顔（1と2）に似た顔を、撮影日時の前後
        /// （SearchStartTime 分前～SearchEndTime 分後、日時不明は今）で探す。検索中は何もしない
        /// </summary>
        private void SearchFace(Image slot, TimelineIconContextMenuEventArgs e)
        {
            Engine engine = FaceServer.Engine;
            if (m_Searching)
            {
                return;
            }
            // The face goes into the chosen slot even when the search then cannot run, and the
            // other slot keeps its earlier face.
            slot.Source = FaceImage.Crop(e.Image, e.X, e.Y, e.W, e.H);
            // A default DateTime (Ticks 0) means the capture time is unknown, so the search window
            // is centred on now.
            m_SearchTime = e.Time.Ticks == 0 ? DateTime.Now : e.Time;
            tab_Search.IsSelected = true;
            if (engine == null || XMLSververInfo == null || !XMLSververInfo.IsFaceSearchControl)
            {
                MsgDisplay("Face search is not available.");
                return;
            }
            // Empty slots have no BitmapSource and are skipped by OfType, so one or two faces are
            // sent.
            List<byte[]> faces = new[] { img_Face1.Source, img_Face2.Source }.OfType<BitmapSource>()
                                 .Select(f => FaceImage.ToJpeg(f, FaceServer.JpegQuality)).ToList();
            // With both defaults of 60, a face taken at 10:00 is searched from 09:00 to 11:00.
            DateTime from = m_SearchTime.AddMinutes(-FaceData("SearchStartTime", 60));
            DateTime to = m_SearchTime.AddMinutes(FaceData("SearchEndTime", 60));
            int similarity = (int)sld_Similarity.Value;
            // Each face is searched on its own, and the hits are concatenated without removing
            // duplicates before being sorted by time.
            RunSearch(() => faces.SelectMany(f => engine.SearchFaces(f, from, to, similarity)).OrderBy(a => a.Time).ToList(),
                      list =>
                      {
                          m_SearchResults = list;
                          ShowLists();
                      });
        }

        /// <summary>
        /// 検索をスレッドで行い、結果を画面のスレッドで渡す（失敗はメッセージ表示）
        /// </summary>
        private void RunSearch(Func<List<FaceAlarm>> search, Action<List<FaceAlarm>> done)
        {
            // Set on the UI thread before the thread starts, so a second request that arrives
            // before the worker runs is already refused.
            m_Searching = true;
            Thread thread = new Thread(() =>
            {
                List<FaceAlarm> result = null;
                string error = null;
                try
                {
                    result = search();
                }
                catch (Exception ex)
                {
                    ExceptionAfterProc.AfterProc(ex);
                    error = ex.Message;
                }
                // BeginInvoke returns to the UI thread, so the flag is cleared and done runs
                // there, never on the worker.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_Searching = false;
                    // result is set only when search returns without throwing; otherwise error
                    // holds the exception message.
                    if (result != null)
                    {
                        done(result);
                    }
                    else
                    {
                        MsgDisplay("Face search failed: " + error);
                    }
                }));
            });
            // A background thread, so a search still running does not keep the process alive at
            // exit.
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region 終了
        /// <summary>
        /// 顔認識サーバから切断する
        /// </summary>
        public void Dispose()
        {
            LogOff();
        }

        /// <summary>
        /// 顔認識サーバからログオフする
        /// </summary>
        private void LogOff()
        {
            Engine engine = FaceServer.Engine;
            // Cleared before logging off, so nothing reading FaceServer.Engine picks up an engine
            // that is in the middle of logging off.
            FaceServer.Engine = null;
            FaceServer.CanRegist = false;
            if (engine != null)
            {
                // A new delegate for the same method and target removes the earlier subscription,
                // because delegate equality compares both.
                engine.AlarmReceived -= new EventHandler<FaceAlarm>(engine_AlarmReceived);
                engine.LogOff();
            }
        }
        #endregion

        #region イベント処理
        /// <summary>
        /// 顔照合アラームが届いた（サーバのスレッド）：カレンダーの日のものなら一覧に加え、通知する
        /// </summary>
        private void engine_AlarmReceived(object sender, FaceAlarm alarm)
        {
            // Moves to the UI thread because m_Alarms, dp_Day and the event subscribers all belong
            // to the UI side.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only alarms dated on the selected day join the list. While yesterday is shown, a
                // live alarm is not listed, but the notification below is still raised.
                if (alarm.Time.Date == (dp_Day.SelectedDate ?? DateTime.Today))
                {
                    m_Alarms.Add(alarm);
                    ShowLists();
                }
                if (FaceMatchingAlarmEvent != null)
                {
                    FaceMatchingAlarmEvent(this, new AlarmNoticeEventArgs { AlarmData = alarm, CameraData = alarm.Camera });
                }
            }));
        }

        /// <summary>
        /// カレンダーの日が変わった：その日のアラーム一覧を読む
        /// </summary>
        private void dp_Day_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            AlarmListInit();
        }

        /// <summary>
        /// サムネイルの大きさが変わった
        /// </summary>
        private void sld_Thumb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyThumbSize();
        }

        /// <summary>
        /// 再生：選んだアラーム・検索結果の日時からそのカメラを再生する
        /// </summary>
        private void btn_Play_Click(object sender, RoutedEventArgs e)
        {
            RaiseVideoControl(clsVideoControlEventArgs.ControlTypes.PlayBack);
        }

        /// <summary>
        /// ライブ：選んだアラーム・検索結果のカメラを選択する
        /// </summary>
        private void btn_Live_Click(object sender, RoutedEventArgs e)
        {
            RaiseVideoControl(clsVideoControlEventArgs.ControlTypes.CameraSelect);
        }

        /// <summary>
        /// 開いているページで選んだ顔のカメラの選択・再生を要求する
        /// </summary>
        private void RaiseVideoControl(clsVideoControlEventArgs.ControlTypes type)
        {
            bool search = tab_Search.IsSelected;
            // The row index maps straight into the backing list because ShowLists builds each
            // ItemsSource in the same order.
            int index = (search ? lv_Search : lv_Alarm).SelectedIndex;
            if (index < 0)
            {
                return;
            }
            FaceAlarm alarm = search ? m_SearchResults[index] : m_Alarms.Items[index];
            // An alarm with no camera is ignored without a message.
            if (alarm.Camera != null)
            {
                if (VideoControl != null)
                {
                    // Only playback sends the alarm time; camera selection sends null.
                    VideoControl(this, new clsVideoControlEventArgs(type, alarm.Camera.CamListId,
                        type == clsVideoControlEventArgs.ControlTypes.PlayBack ? alarm.Time : (DateTime?)null));
                }
            }
        }

        /// <summary>
        /// 削除：選んだアラームを一覧から消す（ConfirmAlmDel なら確認する）
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            // The index is read before the dialog, and the same index is used after it closes.
            int index = lv_Alarm.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            if (ConfirmAlmDel)
            {
                msgDialog dialog = new msgDialog(iconSelect.question, "OK", null, "Cancel", "Delete the selected alarm?");
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
                // Any result other than OK cancels the delete.
                if (dialog.isPushButton != "OK")
                {
                    return;
                }
            }
            // With IsAlarmDeletePerfectry false, the alarm comes back at the next AlarmListInit;
            // with true, it stays out for as long as this list exists.
            m_Alarms.Delete(m_Alarms.Items[index], IsAlarmDeletePerfectry);
            ShowLists();
        }

        /// <summary>
        /// ページを開いた：操作ログに書かせる
        /// </summary>
        private void tab_Pages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 一覧の選択の変化も上がってくるので、ページの切替だけを見る
            TabItem page = ((TabControl)sender).SelectedItem as TabItem;
            // IsVisible is also required, so pages selected while the panel is hidden, such as
            // through the StartPage setter, are not logged.
            if (e.OriginalSource == sender && page != null && IsVisible)
            {
                if (onOpeLogWrite != null)
                {
                    // page.Header is cast to string, so every tab header must be plain text.
                    onOpeLogWrite(new object[] { clsCtrlOpeLog.Face.FaceMon.OpeType.FaceMon, (string)page.Header }, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region IFaceMatchingBase（主画面に埋め込んで使う場合）
        /// <summary>
        /// 表示する（隠れていた場合はカレンダーを今日にし、GetLatestAlarm なら一覧を取得する）
        /// </summary>
        public void Show(bool def, int settingWidth)
        {
            // Refreshing happens only when the panel changes from hidden to visible; calling Show
            // while it is already visible does nothing.
            if (Visibility != Visibility.Visible)
            {
                InitCalendar();
                if (GetLatestAlarm)
                {
                    AlarmListInit();
                }
                // Made visible last, after the calendar and the list have been refreshed.
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 表示してアラームページを開く（アラーム受信時）
        /// </summary>
        public void ShowByAlarm(bool def, int settingWidth)
        {
            Show(def, settingWidth);
            SelectAlarmTab();
        }

        /// <summary>
        /// 表示してアラームページを開く（ポップアップの「アラームリストへ」）
        /// </summary>
        public void ShowByAlarmListClick(bool def, int settingWidth)
        {
            // Behaves exactly like ShowByAlarm.
            ShowByAlarm(def, settingWidth);
        }

        /// <summary>
        /// 隠す
        /// </summary>
        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 幅の指定（埋め込み時はグリッドに合わせて伸びるので何もしない）
        /// </summary>
        public void SetWidth(double wd, bool def)
        {
        }

        /// <summary>
        /// 位置・大きさの指定（埋め込み時は主画面の中なので何もしない）
        /// </summary>
        public void SetDispData(int top, int left, int width, int height, int maximized)
        {
        }

        /// <summary>
        /// 位置・大きさの取得（埋め込み時は保存するものが無いので false）
        /// </summary>
        public bool GetDispData(out int top, out int left, out int width, out int height, out int maximized)
        {
            // Out parameters must be assigned; zeros with false tell the caller there is nothing
            // to save.
            top = left = width = height = maximized = 0;
            return false;
        }

        /// <summary>最小の幅</summary>
        int IFaceMatchingBase.MinWidth
        {
            // The FrameworkElement MinWidth double is truncated for the interface: 320.7 becomes
            // 320.
            get { return (int)MinWidth; }
        }

        /// <summary>最小の高さ</summary>
        int IFaceMatchingBase.MinHeight
        {
            get { return (int)MinHeight; }
        }
        #endregion
    }
}
