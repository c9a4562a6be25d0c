/*
 * Reads the fire receivers and their zone-to-camera mapping from the XML server, opens a client
 * for each receiver, and shows their active alarms. Client events arrive on receive threads and
 * pass through Post, which runs them on the UI thread only while the panel is running and the
 * client is still held. This lets Stop, Terminate and SetupDataFromXML drop stale events. Every
 * list row keeps its FireRow in Tag, so a format change can rewrite the row text, and the camera
 * buttons act on the last row chosen. Log searches and downloads are only raised as events, and
 * FinishLogQuery re-enables a search button once its results arrive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ASM970.Lib.XML;
using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.FRPanel
{
    /// <summary>
    /// 火災監視パネル：火災受信機（XMLサーバの火災表示器構成 FireAlarmUnit@UnitID,ASC970UnitID,IPA,Port）へつなぎ、
    /// 発生中のアラームを一覧にする。火災ログ（一般・火災）の検索とダウンロードを要求し、
    /// アラームの区域に結びついたカメラ（FireAlarmUnit の子 Zone@No,CameraLID）の選択・再生を要求する
    /// </summary>
    public partial class FireBaseWindow : UserControl
    {
        #region デリゲート・イベント
        /// <summary>カメラ操作の要求</summary>
        public delegate void VideoControlEventHandler(object sender, VideoControlEventArgs e);
        /// <summary>ダウンロードの要求</summary>
        public delegate void FRDownloadControlEventHandler(object sender, FRDownloadParamEventArgs e);
        /// <summary>発生中アラーム一覧の変化</summary>
        public delegate void FireAlarmListChangedEventHandler(object sender, FireAlarmListEventArgs e);
        /// <summary>火災受信機との接続状態の変化</summary>
        public delegate void ConnectStateChangedEventHandler(object sender, ConnectStateChangedEventArgs e);

        /// <summary>カメラの選択・再生ボタン</summary>
        public event VideoControlEventHandler VideoControl;
        /// <summary>ダウンロードボタン</summary>
        public event FRDownloadControlEventHandler FRDownloadControl;
        /// <summary>ダウンロードのキャンセルボタン</summary>
        public event EventHandler FRDownloadCancel;
        /// <summary>火災受信機の発生中アラームが変わった</summary>
        public event FireAlarmListChangedEventHandler FireAlarmListChanged;
        /// <summary>火災受信機に接続・切断した</summary>
        public event ConnectStateChangedEventHandler ConnectStateChanged;
        /// <summary>火災受信機に接続できない</summary>
        public event EventHandler<FRSErrorEventArg> FRSErrorEvent;
        /// <summary>ログ検索ボタン</summary>
        public event EventHandler<FRSAlarmlogEventArg> FRSAlarmlogQuery;
        /// <summary>ログ出力（sender がログの文字列）</summary>
        public event EventHandler onLogOutput;
        /// <summary>ヘルプボタン</summary>
        public event RoutedEventHandler onHelpClick;
        /// <summary>閉じるボタン</summary>
        public event RoutedEventHandler onCloseClick;
        /// <summary>確認（Ack）ボタン</summary>
        public event RoutedEventHandler onAckClick;
        #endregion

        #region メンバ
        /// <summary>
        /// 一覧の1行（発生中アラームまたはログ）
        /// </summary>
        private class FireRow
        {
            /// <summary>
            /// Kept as a DateTime rather than text, so changing the display format can re-render
            /// the row.
            /// </summary>
            public DateTime Time;
            /// <summary>
            /// Receiver ID; together with Zone it is the key used to look up the camera.
            /// </summary>
            public int UnitID;
            public int Zone;
            public int Addr;
            public string State;
            /// <summary>区域のカメラID（0:無し）</summary>
            public uint CamID;
        }

        /// <summary>火災ログ結果の日時書式</summary>
        private const string LOG_TIME = "yyyy/MM/dd HH:mm:ss";

        /// <summary>日時の表示</summary>
        private readonly ResultFormat m_Format = new ResultFormat();

        /// <summary>火災受信機</summary>
        private readonly List<FireReceiverClient> m_clients = new List<FireReceiverClient>();

        /// <summary>（火災受信機ID, 区域）→ カメラID</summary>
        private readonly Dictionary<Tuple<int, int>, uint> m_cameras = new Dictionary<Tuple<int, int>, uint>();

        /// <summary>火災受信機ごとの発生中アラーム</summary>
        private readonly SortedDictionary<int, List<FireAlarmListItem>> m_alarms = new SortedDictionary<int, List<FireAlarmListItem>>();

        /// <summary>接続中（Start から Stop まで）</summary>
        private bool m_blnRunning;

        /// <summary>最後に選んだ行（カメラ操作の対象）</summary>
        private FireRow m_current;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FireBaseWindow()
        {
            // Builds the XAML-declared controls (lists, text boxes, buttons) that the rest of this
            // class uses by name.
            InitializeComponent();
        }

        #region プロパティ
        /// <summary>XMLサーバ</summary>
        public XMLServerInfo XML_INFO { get; set; }
        #endregion

        #region 設定・接続
        /// <summary>
        /// 火災受信機と区域のカメラを XML_INFO の火災表示器構成から読む（接続中なら切る）
        /// </summary>
        public void SetupDataFromXML()
        {
            // Existing clients are stopped and removed first, so events still queued from them are
            // dropped by Post instead of mixing with the new setup.
            Terminate();
            m_cameras.Clear();
            // The request asks for the fire alarm unit structure under this panel's unit ID on the
            // XML server.
            ResultDat dat = XML_INFO.getStructureList((int)XmlCmd.XMCFireAlarmUnit, 0, XML_INFO.UnitID);
            // With error code -1 the panel is left without any receivers or cameras.
            if (dat.ErrorCode == -1)
            {
                Log("[FIRE:ERROR]SetupDataFromXML: no fire alarm unit structure");
                return;
            }
            // Descendants finds FireAlarmUnit elements at any depth of the returned XML.
            foreach (XElement unit in XElement.Parse(dat.XmlData).Descendants("FireAlarmUnit"))
            {
                try
                {
                    // An explicit int cast of a missing attribute throws ArgumentNullException,
                    // and a non-numeric value throws FormatException; both are caught below and
                    // skip this unit.
                    int unitID = (int)unit.Attribute("UnitID");
                    int ascUnitID = (int)unit.Attribute("ASC970UnitID");
                    // The client is added before its zones are read, so it stays registered even
                    // if a later Zone element fails to parse.
                    AddClient(new FireReceiverClient(unitID, (string)unit.Attribute("IPA"), (int)unit.Attribute("Port")));
                    foreach (XElement zone in unit.Elements("Zone"))
                    {
                        uint lid = (uint)zone.Attribute("CameraLID");
                        // For example, when not global, ASC970UnitID 3 and CameraLID 12 give
                        // 300012; a repeated receiver and zone pair overwrites the earlier camera.
                        m_cameras[Tuple.Create(unitID, (int)zone.Attribute("No"))] = XML_INFO.isGlobal ? lid : (uint)ascUnitID * 100000 + lid;
                    }
                }
                catch (Exception ex)
                {
                    // 属性の無い・読めない受信機は使わない
                    Log("[FIRE:ERROR]SetupDataFromXML: " + unit.ToString() + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 火災受信機を加える（受信スレッドのイベントは画面のスレッドで処理して知らせる）
        /// </summary>
        private void AddClient(FireReceiverClient client)
        {
            // The three handlers all forward through Post, so this class reaches its own
            // subscribers and controls only on the UI thread.
            client.ConnectStateChanged += new EventHandler<ConnectStateChangedEventArgs>(client_ConnectStateChanged);
            client.ConnectError += new EventHandler<FRSErrorEventArg>(client_ConnectError);
            client.FireAlarmListChanged += new EventHandler<FireAlarmListEventArgs>(client_FireAlarmListChanged);
            m_clients.Add(client);
        }

        /// <summary>
        /// 火災受信機に接続・切断した（受信スレッド）
        /// </summary>
        private void client_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            // The log line and the outward event come after the Post check, so a client that was
            // stopped or removed reports nothing.
            Post((FireReceiverClient)sender, () =>
            {
                Log("[FIRE:EVENT]ConnectStateChanged UnitID=" + e.UnitID.ToString() + " Connected=" + e.Connected.ToString());
                if (ConnectStateChanged != null)
                {
                    ConnectStateChanged(this, e);
                }
            });
        }

        /// <summary>
        /// 火災受信機に接続できない（受信スレッド）
        /// </summary>
        private void client_ConnectError(object sender, FRSErrorEventArg e)
        {
            Post((FireReceiverClient)sender, () =>
            {
                if (FRSErrorEvent != null)
                {
                    FRSErrorEvent(this, e);
                }
            });
        }

        /// <summary>
        /// 火災受信機の発生中アラームが変わった（受信スレッド）
        /// </summary>
        private void client_FireAlarmListChanged(object sender, FireAlarmListEventArgs e)
        {
            Post((FireReceiverClient)sender, () =>
            {
                // Each report replaces that receiver's whole list, so an alarm missing from a
                // later report disappears from the display.
                m_alarms[e.FAUnitID] = e.FireAlarmList;
                ShowAlarms();
                if (FireAlarmListChanged != null)
                {
                    FireAlarmListChanged(this, e);
                }
            });
        }

        /// <summary>
        /// 火災受信機への接続を始める
        /// </summary>
        public void Start()
        {
            // Calling Stop first resets the alarms and client state, so calling Start twice starts
            // each client once from an empty list.
            Stop();
            m_blnRunning = true;
            m_clients.ForEach(c => c.Start());
        }

        /// <summary>
        /// 火災受信機から切断する（発生中アラームの一覧は空にする）
        /// </summary>
        public void Stop()
        {
            // The flag is cleared before the clients stop, so events they have already posted are
            // discarded when they reach the UI thread.
            m_blnRunning = false;
            m_clients.ForEach(c => c.Stop());
            // Clearing then redrawing empties the alarm list on screen, because a stopped panel
            // holds no active alarms.
            m_alarms.Clear();
            ShowAlarms();
        }

        /// <summary>
        /// 終了：切断して火災受信機を捨てる
        /// </summary>
        public void Terminate()
        {
            Stop();
            m_clients.Clear();
        }

        /// <summary>
        /// 受信スレッドのイベントを画面のスレッドで処理する（止めた・捨てた受信機のものは捨てる）
        /// </summary>
        private void Post(FireReceiverClient client, Action action)
        {
            // BeginInvoke queues the work without blocking the receive thread, and the check runs
            // on the UI thread when the work executes.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The client must still be in m_clients, which Terminate and SetupDataFromXML
                // empty, and the panel must be running.
                if (m_blnRunning && m_clients.Contains(client))
                {
                    action();
                }
            }));
        }
        #endregion

        #region 表示
        /// <summary>
        /// 言語を設定する（0:英語 1:中国語 3:英語(GB)）
        /// </summary>
        public void SetCulture(int langType)
        {
            // Routing the change through ChangeFormat reads the period texts in the old culture
            // before the culture is switched.
            ChangeFormat(() => m_Format.SetCulture(langType));
        }

        /// <summary>
        /// 日時の表示書式を設定する
        /// </summary>
        /// <param name="dayType">日付（0:dd/MM/yy 1:dd/MMM/yy 2:MM/dd/yy 3:MMM/dd/yy 4:yy/MM/dd）</param>
        /// <param name="timeType">時刻（0:24時間 1:12時間）</param>
        public void SetDayFormat(int dayType, int timeType)
        {
            ChangeFormat(() =>
            {
                m_Format.DayFormat = dayType;
                m_Format.TimeFormat = timeType;
            });
        }

        /// <summary>
        /// 表示書式を変え、検索期間と一覧を新しい書式で出し直す
        /// </summary>
        private void ChangeFormat(Action change)
        {
            DateTime start, end;
            // The texts must be read with the old format before change runs; the non-short-circuit
            // & attempts both reads, and both must succeed.
            bool read = m_Format.TryRead(txtStart.Text, out start) & m_Format.TryRead(txtEnd.Text, out end);
            // If either period text cannot be read, it is left as typed and only the list rows are
            // re-rendered.
            change();
            if (read)
            {
                txtStart.Text = m_Format.Show(start);
                txtEnd.Text = m_Format.Show(end);
            }
            // Every row in the alarm, general and fire lists is rewritten from its stored FireRow,
            // so no list keeps text in the old format.
            foreach (ListBox list in new[] { lstAlarm, lstGeneral, lstFire })
            {
                foreach (ListBoxItem item in list.Items)
                {
                    item.Content = Text((FireRow)item.Tag);
                }
            }
        }

        /// <summary>
        /// 初めて表示する時の初期表示：検索期間を今日の0時から今まで
        /// </summary>
        public void InitDisplayItems()
        {
            // The search period starts at midnight of today and ends at the current time.
            txtStart.Text = m_Format.Show(DateTime.Today);
            txtEnd.Text = m_Format.Show(DateTime.Now);
        }

        /// <summary>
        /// 高さを設定する
        /// </summary>
        public void SetHeight(double ht)
        {
            // Zero or negative heights are ignored, so the current height stays.
            if (ht > 0)
            {
                Height = ht;
            }
        }

        /// <summary>
        /// 幅を設定する
        /// </summary>
        /// <param name="wd">幅</param>
        /// <param name="isValid">幅が有効か（false なら変えない）</param>
        public void SetWidth(double wd, bool isValid)
        {
            if (isValid)
            {
                Width = wd;
            }
        }

        /// <summary>
        /// ログ検索部を開く・閉じる
        /// </summary>
        public void DisplayWindow(bool isVisible)
        {
            pnlLog.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// ログ検索部を閉じる
        /// </summary>
        public void CloseSearchWindow()
        {
            DisplayWindow(false);
        }

        /// <summary>一般ログのダウンロードボタン</summary>
        public void SetGeneralDLBtnEnabled(bool isEnabled)
        {
            btnGeneralDL.IsEnabled = isEnabled;
        }

        /// <summary>一般ログのダウンロードキャンセルボタン</summary>
        public void SetGeneralDLCancelBtnEnabled(bool isEnabled)
        {
            btnGeneralDLCancel.IsEnabled = isEnabled;
        }

        /// <summary>火災ログのダウンロードボタン</summary>
        public void SetFireDLBtnEnabled(bool isEnabled)
        {
            btnFireDL.IsEnabled = isEnabled;
        }

        /// <summary>火災ログのダウンロードキャンセルボタン</summary>
        public void SetFireDLCancelBtnEnabled(bool isEnabled)
        {
            btnFireDLCancel.IsEnabled = isEnabled;
        }

        /// <summary>CD/DVD書き込みの選択</summary>
        public void SetBurnToCDEnabled(bool isEnabled)
        {
            chkBurn.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 火災ログの検索結果を一覧に出す
        /// </summary>
        /// <param name="iLogKind">ログ種別（0:一般 1:火災）</param>
        /// <param name="iCount">件数</param>
        /// <param name="strXML">結果XML（&lt;FireLog&gt;&lt;Log Time UnitID Zone Addr State/&gt;…&lt;/FireLog&gt;）</param>
        public void UpdateLog(int iLogKind, int iCount, string strXML)
        {
            // Rows parsed before any failure are still shown, because Fill runs after the catch.
            List<FireRow> rows = new List<FireRow>();
            try
            {
                // A count of 0 or less skips parsing, and the list is emptied.
                if (iCount > 0)
                {
                    foreach (XElement log in XElement.Parse(strXML).Elements("Log"))
                    {
                        // Time must match "yyyy/MM/dd HH:mm:ss" exactly; a mismatch throws
                        // FormatException, which ends parsing at that entry.
                        rows.Add(Row(DateTime.ParseExact((string)log.Attribute("Time"), LOG_TIME, CultureInfo.InvariantCulture),
                                     (int)log.Attribute("UnitID"), (int)log.Attribute("Zone"), (int)log.Attribute("Addr"), (string)log.Attribute("State")));
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[FIRE:ERROR]UpdateLog: " + ex.Message);
            }
            // Kind 0 fills the general list, and any other value fills the fire list.
            Fill(LogList(iLogKind), rows);
        }

        /// <summary>
        /// 火災ログの検索が終わった（検索ボタンを戻す）
        /// </summary>
        public void FinishLogQuery(int iLogKind)
        {
            (iLogKind == 0 ? btnGeneralSearch : btnFireSearch).IsEnabled = true;
        }

        /// <summary>
        /// 発生中アラームの一覧を出し直す（受信機ID順、各受信機は発生順）
        /// </summary>
        private void ShowAlarms()
        {
            // m_alarms is sorted by receiver ID, so rows appear grouped by receiver, each group in
            // the order its list was reported.
            Fill(lstAlarm, m_alarms.SelectMany(u => u.Value.Select(a => Row(a.TimeStamp, u.Key, a.Zone, a.Addr, a.State))));
        }

        /// <summary>
        /// 一覧に行を出す
        /// </summary>
        private void Fill(ListBox list, IEnumerable<FireRow> rows)
        {
            // Clearing the items does not reset m_current, so the last chosen row stays the camera
            // target.
            list.Items.Clear();
            foreach (FireRow row in rows)
            {
                list.Items.Add(new ListBoxItem { Content = Text(row), Tag = row });
            }
        }

        /// <summary>
        /// 行を作る（区域のカメラを引く）
        /// </summary>
        private FireRow Row(DateTime time, int unitID, int zone, int addr, string state)
        {
            uint camID;
            // When the receiver and zone have no mapping, TryGetValue leaves camID at 0, which
            // means no camera.
            m_cameras.TryGetValue(Tuple.Create(unitID, zone), out camID);
            return new FireRow { Time = time, UnitID = unitID, Zone = zone, Addr = addr, State = state, CamID = camID };
        }

        /// <summary>
        /// 行の表示
        /// </summary>
        private string Text(FireRow row)
        {
            // D7 pads the camera ID to seven digits, so 300012 shows as "0300012", and a zone
            // without a camera shows "-".
            return m_Format.Show(row.Time) + "  Unit " + row.UnitID.ToString() + "  Zone " + row.Zone.ToString() + "  Addr " + row.Addr.ToString()
                   + "  " + row.State + "  Camera " + (row.CamID == 0 ? "-" : row.CamID.ToString("D7"));
        }

        /// <summary>
        /// ログ種別の一覧
        /// </summary>
        private ListBox LogList(int kind)
        {
            return (kind == 0) ? lstGeneral : lstFire;
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        private void Log(string text)
        {
            if (onLogOutput != null)
            {
                // The log text itself is passed as the sender, as the onLogOutput documentation
                // says.
                onLogOutput(text, EventArgs.Empty);
            }
        }
        #endregion

        #region ボタン
        /// <summary>
        /// 一覧の選択：最後に選んだ行をカメラ操作の対象にする
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection adds nothing, so it leaves m_current unchanged; only a newly selected
            // row replaces it.
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly added item is used, whichever list it comes from.
                m_current = (FireRow)((ListBoxItem)e.AddedItems[0]).Tag;
            }
        }

        /// <summary>カメラ選択</summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            RaiseVideoControl(eVideoControls.Select);
        }

        /// <summary>アラーム時刻から再生</summary>
        private void btnPlayback_Click(object sender, RoutedEventArgs e)
        {
            RaiseVideoControl(eVideoControls.Playback);
        }

        /// <summary>
        /// 選んだ行のカメラ操作を要求する（カメラの無い区域は何もしない）
        /// </summary>
        private void RaiseVideoControl(eVideoControls control)
        {
            // Nothing is raised when no row has been chosen or the chosen row's zone has no
            // camera.
            if (m_current != null && m_current.CamID != 0)
            {
                if (VideoControl != null)
                {
                    VideoControl(this, new VideoControlEventArgs { control = control, cameraId = m_current.CamID.ToString(), startDate = m_current.Time });
                }
            }
        }

        /// <summary>確認</summary>
        private void btnAck_Click(object sender, RoutedEventArgs e)
        {
            if (onAckClick != null)
            {
                onAckClick(sender, e);
            }
        }

        /// <summary>ヘルプ</summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            if (onHelpClick != null)
            {
                onHelpClick(sender, e);
            }
        }

        /// <summary>閉じる</summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (onCloseClick != null)
            {
                onCloseClick(sender, e);
            }
        }

        /// <summary>
        /// ログ検索（ボタンの Tag がログ種別）：検索が終わるまでボタンを止める
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            DateTime start, end;
            // Both period texts must parse in the current display format before any search is
            // raised.
            if (!m_Format.TryRead(txtStart.Text, out start) || !m_Format.TryRead(txtEnd.Text, out end))
            {
                Log("[FIRE:ERROR]search period is not in the format " + m_Format.Pattern);
                return;
            }
            Button button = (Button)sender;
            // The button stays disabled until FinishLogQuery re-enables the button for that log
            // kind.
            button.IsEnabled = false;
            if (FRSAlarmlogQuery != null)
            {
                FRSAlarmlogQuery(this, new FRSAlarmlogEventArg
                {
                    startTime = start,
                    endTime = end,
                    zone = txtZone.Text.Trim(),
                    addr = txtAddr.Text.Trim(),
                    skind = int.Parse((string)button.Tag),
                });
            }
        }

        /// <summary>
        /// ダウンロード（ボタンの Tag がログ種別）：その一覧で選んだログのカメラを要求する
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            int minutes;
            // The duration must be a whole number of minutes above 0; for example, "0", "-5" and
            // "abc" are all rejected.
            if (!int.TryParse(txtDuration.Text, out minutes) || minutes <= 0)
            {
                Log("[FIRE:ERROR]download minutes is not a positive number");
                return;
            }
            // The button's Tag must be a numeric string, where "0" means general and "1" means
            // fire; int.Parse throws otherwise.
            int kind = int.Parse((string)((Button)sender).Tag);
            if (FRDownloadControl != null)
            {
                // Selected rows are passed in selection order, and a row whose zone has no camera
                // goes out with camId 0; burning is requested only when the option is both enabled
                // and checked.
                FRDownloadControl(this, new FRDownloadParamEventArgs
                {
                    downloadList = LogList(kind).SelectedItems.Cast<ListBoxItem>().Select(i => (FireRow)i.Tag)
                                    .Select(r => new FRDownLoadListItem { camId = r.CamID, startTime = r.Time }).ToList(),
                    downloadDurationMin = minutes,
                    audioDownload = chkAudio.IsChecked == true,
                    burnToCDDVD = chkBurn.IsEnabled && chkBurn.IsChecked == true,
                    viewerDownload = chkViewer.IsChecked == true,
                    logkind = kind,
                });
            }
        }

        /// <summary>ダウンロードのキャンセル</summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (FRDownloadCancel != null)
            {
                FRDownloadCancel(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
