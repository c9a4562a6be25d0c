/*
 * Builds the search-condition panel for recordings, alarm logs and operation logs, and turns each
 * search into an event that the host screen handles. The list methods fill the camera, alarm and
 * operation-type lists from the XML server's structure lists, a camera table or reflection. Each
 * list item keeps the IDs its query needs in its Tag or Content. The three search buttons share
 * one start/end date pair, which is parsed and shown through a single ResultFormat. A search that
 * cannot start does not raise a query event: it sets EndReason and raises onErrorEvent, and the
 * tab index (0 recording, 1 alarm log, 2 operation log) picks which reset and result list apply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ASM970.control.GUI.SRPanel;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;
using ASM970.Lib.TransObject;

namespace ASM970.control.GUI.SPanel
{
    /// <summary>
    /// 検索パネル：録画・アラームログ・操作ログの検索条件（共通の開始・終了日時と、種別ごとのタブ）
    /// </summary>
    public partial class SearchPanel : UserControl
    {
        #region 定数
        /// <summary>終了理由: 検索を始められない（検索できるカメラが無い）</summary>
        private const int END_NOT_STARTED = 1;
        /// <summary>終了理由: 検索条件が正しくない</summary>
        private const int END_INVALID_CONDITION = 6;
        #endregion

        #region メンバ
        /// <summary>
        /// The single formatter used both to parse the date boxes and to write them back, so the
        /// language and format setters must go through Reformat to keep the boxes parseable.
        /// </summary>
        private readonly ResultFormat m_Format = new ResultFormat();
        /// <summary>
        /// The panel's own record of whether the result list is shown; it is flipped by the result
        /// button and forced to true on a tab change, without reading the host's actual state.
        /// </summary>
        private bool m_ResultVisible;
        #endregion

        #region イベント
        /// <summary>録画検索ボタン</summary>
        public event EventHandler<onSearchEventArg> onSearchQuery;

        /// <summary>アラームログ検索ボタン</summary>
        public event EventHandler<onAlarmlogEventArg> onAlarmlogQuery;

        /// <summary>操作ログ検索ボタン</summary>
        public event EventHandler<onOperationlogEventArg> onOpelogQuery;

        /// <summary>録画検索のキャンセル</summary>
        public event Action onCancelRequest;

        /// <summary>検索種別タブが変わった</summary>
        public event EventHandler<onSearchTypeTagEventArg> onSearchTypeTag;

        /// <summary>結果一覧の表示・非表示ボタン</summary>
        public event EventHandler<VisibleChangeArgs> onNotifyVisibility;

        /// <summary>閉じるボタン</summary>
        public event EventHandler onCloseRequest;

        /// <summary>リセットボタン</summary>
        public event EventHandler onClickResetBtn;

        /// <summary>検索を始められない（理由は EndReason）</summary>
        public event EventHandler onErrorEvent;

        /// <summary>メッセージ欄への知らせ（sender はメッセージ文字列）</summary>
        public event EventHandler onSearchErrMsgNotify;
        #endregion

        #region プロパティ
        /// <summary>検索中か（画面本体が立てて下ろす）</summary>
        public bool IsNowSearching { get; set; }

        /// <summary>検索を始められなかった理由（1:始められない 6:条件が正しくない）</summary>
        public int EndReason { get; private set; }

        /// <summary>構成（カメラ・アラーム・録画装置）を読むXMLサーバ</summary>
        public XMLServerInfo info { get; set; }

        /// <summary>言語（0:英語 1:中国語 3:英語(GB)）</summary>
        public int LangType
        {
            // Write-only setters: each changes the formatter and re-renders the dates already
            // entered, so a culture switch keeps the chosen times.
            set { Reformat(() => m_Format.SetCulture(value)); }
        }

        /// <summary>日時入力の日付フォーマット</summary>
        public int TimeFormat
        {
            set { Reformat(() => m_Format.DayFormat = value); }
        }

        /// <summary>日時入力を24時間表示にするか</summary>
        public bool isTime24H
        {
            // True (24-hour) maps to format 0 and false to format 1.
            set { Reformat(() => m_Format.TimeFormat = value ? 0 : 1); }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SearchPanel()
        {
            // The date boxes exist only after InitializeComponent, so the default times can be
            // filled in only after it.
            InitializeComponent();
            ResetTimes();
        }

        #region 一覧
        /// <summary>
        /// 録画検索のカメラ一覧をユニットのカメラ構成から作る
        /// </summary>
        public void showCameraList(int unitID)
        {
            // If the structure list cannot be fetched, Elements yields nothing and the list is
            // left empty rather than keeping the old cameras.
            m_Cameras.Items.Clear();
            foreach (XElement cam in Elements((int)CtrlXmlCode.STRUCTURE_EN_3, unitID, "Camera"))
            {
                // The explicit int conversion throws if a Camera element has no LogicalID
                // attribute, while a missing Title becomes null.
                AddCamera(unitID, (int)cam.Attribute("LogicalID"), (string)cam.Attribute("Title"));
            }
        }

        /// <summary>
        /// 録画検索のカメラ一覧をカメラ表（UnitID, LogicalID, あれば Title）から作る
        /// </summary>
        public void showCameraList(DataTable cameras)
        {
            m_Cameras.Items.Clear();
            foreach (DataRow row in cameras.Rows)
            {
                // Without a Title column the item text is just the ID and a space, for example "12
                // ".
                AddCamera(Convert.ToInt32(row["UnitID"]), Convert.ToInt32(row["LogicalID"]), cameras.Columns.Contains("Title") ? row["Title"].ToString() : null);
            }
        }

        /// <summary>
        /// アラームログ検索のアラーム一覧をユニットのアラーム構成から作る
        /// </summary>
        public void showAlarmLogSearchList(int unitID)
        {
            m_Alarms.Items.Clear();
            AddAlarms(unitID);
        }

        /// <summary>
        /// アラームログ検索のアラーム一覧を、カメラ表にある各ユニットのアラーム構成から作る
        /// </summary>
        public void showAlarmLogSearchList(DataTable cameras)
        {
            m_Alarms.Items.Clear();
            // Distinct fetches each unit's alarm structure once even when the table lists several
            // cameras of that unit; units are added in order of first appearance.
            foreach (int unitID in cameras.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["UnitID"])).Distinct())
            {
                AddAlarms(unitID);
            }
        }

        /// <summary>
        /// 操作ログ検索の操作種別一覧を作る（操作ログの種別。ユニットに依らない）
        /// </summary>
        public void showOpeLogSearchList(int unitID)
        {
            m_OpeTypes.Items.Clear();
            // Takes the types nested two levels below clsCtrlOpeLog; each of their names becomes
            // an item and is later sent unchanged as an operation-type filter string.
            foreach (Type type in typeof(clsCtrlOpeLog).GetNestedTypes().SelectMany(t => t.GetNestedTypes()))
            {
                m_OpeTypes.Items.Add(new ListBoxItem { Content = type.Name });
            }
        }

        /// <summary>
        /// 検索には使わない（切替履歴は録画検索が、カメラID表は結果一覧のダウンロードが使う）
        /// </summary>
        public void SetRecorderHistory(DataTable dt)
        {
        }

        /// <summary>
        /// 検索には使わない（結果一覧のダウンロードが使う）
        /// </summary>
        public void SetASR500CamID(DataTable dt)
        {
        }

        /// <summary>
        /// 検索には使わない（結果一覧のダウンロードが使う）
        /// </summary>
        public void SetVISVRCamID(DataTable dt)
        {
        }
        #endregion

        #region 条件
        /// <summary>
        /// 録画検索の条件を初期状態にする
        /// </summary>
        public void QueryReset()
        {
            // All three resets also reset the shared start and end dates, so resetting one tab
            // changes the dates shown for the others.
            m_Cameras.UnselectAll();
            ResetTimes();
        }

        /// <summary>
        /// アラームログ検索の条件を初期状態にする
        /// </summary>
        public void QueryAlarmlogReset()
        {
            m_Alarms.UnselectAll();
            ResetTimes();
        }

        /// <summary>
        /// 操作ログ検索の条件を初期状態にする
        /// </summary>
        public void QueryOpelogReset()
        {
            m_OpeTypes.UnselectAll();
            m_Operators.Text = string.Empty;
            m_Clients.Text = string.Empty;
            ResetTimes();
        }

        /// <summary>
        /// 録画検索の条件を使える・使えなくする（検索中はキャンセルだけ使える）
        /// </summary>
        public void SetPanelEnable(bool isEnabled)
        {
            m_Cameras.IsEnabled = isEnabled;
            m_SearchBtn.IsEnabled = isEnabled;
            // The cancel button is always the inverse of the search button, so only one of them
            // can be pressed at a time.
            m_CancelBtn.IsEnabled = !isEnabled;
        }

        /// <summary>
        /// アラームログ検索の条件を使える・使えなくする
        /// </summary>
        public void SetPanelEnableAlarm(bool isEnabled)
        {
            m_AlarmPanel.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 操作ログ検索の条件を使える・使えなくする
        /// </summary>
        public void SetPanelEnableOpelog(bool isEnabled)
        {
            m_OpePanel.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 検索条件（タブ）を出す・隠す
        /// </summary>
        public void ChangeLongMode(bool isLong)
        {
            m_Tabs.Visibility = isLong ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 開始・終了日時の入力を出す・隠す
        /// </summary>
        public void StartEndTimeSelecterVisibleChange(Visibility visibility)
        {
            m_TimeSelecter.Visibility = visibility;
        }

        /// <summary>
        /// 録画検索をやめるよう求める
        /// </summary>
        public void CancelSearch()
        {
            // Raised both by the cancel button and by host code; it does nothing when no handler
            // is attached.
            if (onCancelRequest != null)
            {
                onCancelRequest();
            }
        }
        #endregion

        #region ボタン
        /// <summary>
        /// 録画検索：選んだカメラごとに、録画している録画装置と日時で検索条件を作る。
        /// 録画装置の無いカメラは知らせて外す
        /// </summary>
        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            DateTime start, end;
            // Each Tag is the {unit ID, logical ID} pair stored by AddCamera, taken in list order
            // rather than in the order the cameras were clicked.
            List<int[]> cams = Selected(m_Cameras).Select(item => (int[])item.Tag).ToList();
            // An empty camera selection is treated as an invalid condition, unlike the alarm and
            // operation-log searches, which accept an empty selection.
            if (!ReadTimes(out start, out end) || cams.Count == 0)
            {
                Error(END_INVALID_CONDITION);
                return;
            }
            List<SearchInfo> infos = new List<SearchInfo>();
            List<int> missing = new List<int>();
            foreach (int[] cam in cams)
            {
                // Cameras whose recorder is not found are collected and skipped, so one missing
                // recorder does not stop the search for the other cameras.
                clsRecorder rec = info.getRecorderInfo(cam[0], cam[1]);
                if (rec == null)
                {
                    missing.Add(cam[1]);
                    continue;
                }
                // グローバル番号はそのまま、他はユニットID×100000＋論理ID（結果一覧から再生するときの番号）
                string id = (info.isGlobal ? cam[1] : cam[0] * 100000 + cam[1]).ToString();
                // For example, unit 3, logical ID 12 gives the key "300012" when not global; the
                // recorder is stored under the same key that the search info carries, so a result
                // row can be matched back to its recorder.
                ResultDownload.Recorders[id] = rec;
                infos.Add(new SearchInfo { CameraID = id, IPAddr = rec.IPAddr, HttpPort = rec.PortNo, StartTime = start, EndTime = end });
            }
            // The message lists the logical IDs only, so cameras of different units with the same
            // logical ID look the same in it.
            if (missing.Count > 0)
            {
                if (onSearchErrMsgNotify != null)
                {
                    onSearchErrMsgNotify("No recorder records camera " + string.Join(", ", missing) + ".", EventArgs.Empty);
                }
            }
            // When every selected camera lacked a recorder, the missing-recorder message has
            // already been sent and the error reason is END_NOT_STARTED, not the invalid-condition
            // reason.
            if (infos.Count == 0)
            {
                Error(END_NOT_STARTED);
                return;
            }
            if (onSearchQuery != null)
            {
                // The unit ID is taken from the first selected camera even when cameras of several
                // units are selected, and it is narrowed to short.
                onSearchQuery(this, new onSearchEventArg { myList = infos, UnitID = (short)cams[0][0] });
            }
        }

        /// <summary>
        /// アラームログ検索：選んだアラーム（一覧の順）と日時
        /// </summary>
        private void AlarmSearchBtn_Click(object sender, RoutedEventArgs e)
        {
            DateTime start, end;
            if (!ReadTimes(out start, out end))
            {
                Error(END_INVALID_CONDITION);
                return;
            }
            if (onAlarmlogQuery != null)
            {
                // No selected alarms gives an empty alarm list in the query; what that means is
                // left to the handler.
                onAlarmlogQuery(this, new onAlarmlogEventArg
                {
                    alarmid = Selected(m_Alarms).Select(item => (globalAlarmid)item.Tag).ToList(),
                    startTime = start,
                    endTime = end,
                });
            }
        }

        /// <summary>
        /// 操作ログ検索：選んだ操作種別、入力した操作者・クライアントと日時
        /// </summary>
        private void OpeSearchBtn_Click(object sender, RoutedEventArgs e)
        {
            DateTime start, end;
            if (!ReadTimes(out start, out end))
            {
                Error(END_INVALID_CONDITION);
                return;
            }
            if (onOpelogQuery != null)
            {
                // Operator and client boxes are split on commas, so an empty box gives an empty
                // list.
                onOpelogQuery(this, new onOperationlogEventArg
                {
                    opetypelist = Selected(m_OpeTypes).Select(item => (string)item.Content).ToList(),
                    operatorlist = Words(m_Operators.Text),
                    clientlist = Words(m_Clients.Text),
                    startTime = start,
                    endTime = end,
                });
            }
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            CancelSearch();
        }

        /// <summary>
        /// 結果一覧の表示・非表示ボタン（今のタブの結果一覧）
        /// </summary>
        private void ResultBtn_Click(object sender, RoutedEventArgs e)
        {
            // The toggle flips the panel's flag before telling the host; after a tab change has
            // set it to true, the next click asks to hide the list.
            m_ResultVisible = !m_ResultVisible;
            if (onNotifyVisibility != null)
            {
                // Index 0 sets neither flag, which selects the recording result list.
                onNotifyVisibility(this, new VisibleChangeArgs
                {
                    IsAlarmlog = m_Tabs.SelectedIndex == 1,
                    IsOpelog = m_Tabs.SelectedIndex == 2,
                    IsResultVisible = m_ResultVisible,
                });
            }
        }

        /// <summary>
        /// リセットボタン（今のタブの条件）
        /// </summary>
        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Any index other than 1 or 2 (including -1 with no tab selected) resets the recording
            // conditions.
            switch (m_Tabs.SelectedIndex)
            {
                case 1:
                    QueryAlarmlogReset();
                    break;
                case 2:
                    QueryOpelogReset();
                    break;
                default:
                    QueryReset();
                    break;
            }
            if (onClickResetBtn != null)
            {
                onClickResetBtn(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (onCloseRequest != null)
            {
                onCloseRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 検索種別タブが変わった（画面本体がそのタブの結果一覧を出す）
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 一覧の選択の変化もここへ上がってくる
            if (e.OriginalSource != m_Tabs)
            {
                return;
            }
            // A tab change makes the host show that tab's result list, so the flag is set to match
            // before the event.
            m_ResultVisible = true;
            if (onSearchTypeTag != null)
            {
                onSearchTypeTag(this, new onSearchTypeTagEventArg { isAlarmLog = m_Tabs.SelectedIndex == 1, isOpeLog = m_Tabs.SelectedIndex == 2 });
            }
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// 検索を始められない理由を知らせる
        /// </summary>
        private void Error(int reason)
        {
            // EndReason is set before the event is raised, because handlers receive only
            // EventArgs.Empty and must read the reason from this property.
            EndReason = reason;
            if (onErrorEvent != null)
            {
                onErrorEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 開始・終了日時を読む（読めない、または開始が終了より後でない場合 false）
        /// </summary>
        private bool ReadTimes(out DateTime start, out DateTime end)
        {
            // Both strings are parsed before the checks are combined, so a failed start does not
            // skip reading the end.
            bool read = m_Format.TryRead(m_Start.Text, out start);
            // The start must be strictly before the end: equal times, for example both 10:00, are
            // rejected as an invalid condition.
            return m_Format.TryRead(m_End.Text, out end) && read && start < end;
        }

        /// <summary>
        /// 開始日時を今日の0時、終了日時を今にする
        /// </summary>
        private void ResetTimes()
        {
            m_Start.Text = m_Format.Show(DateTime.Today);
            m_End.Text = m_Format.Show(DateTime.Now);
        }

        /// <summary>
        /// 表示書式を変え、入力中の日時を新しい書式で出し直す
        /// </summary>
        private void Reformat(Action change)
        {
            DateTime start, end;
            // The dates are parsed with the old format before the change; parsing after it could
            // fail or misread the text already in the boxes.
            bool hasStart = m_Format.TryRead(m_Start.Text, out start);
            bool hasEnd = m_Format.TryRead(m_End.Text, out end);
            change();
            // A box that could not be parsed keeps its typed text instead of being cleared.
            if (hasStart)
            {
                m_Start.Text = m_Format.Show(start);
            }
            if (hasEnd)
            {
                m_End.Text = m_Format.Show(end);
            }
        }

        /// <summary>
        /// 一覧に録画検索のカメラ（Tag は {ユニットID, 論理ID}）を足す
        /// </summary>
        private void AddCamera(int unitID, int logicalID, string title)
        {
            // The Tag array is read back by SearchBtn_Click as index 0 = unit ID and index 1 =
            // logical ID, so the order must stay the same.
            m_Cameras.Items.Add(new ListBoxItem { Content = logicalID + " " + title, Tag = new[] { unitID, logicalID } });
        }

        /// <summary>
        /// 一覧にユニットのアラーム（Tag は globalAlarmid）を足す
        /// </summary>
        private void AddAlarms(int unitID)
        {
            foreach (XElement alarm in Elements((int)CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, unitID, "Alarm"))
            {
                // The alarm Tag pairs the alarm's logical ID with its unit, so alarms of different
                // units with equal IDs stay distinct in the query.
                int id = (int)alarm.Attribute("LogicalID");
                m_Alarms.Items.Add(new ListBoxItem { Content = id + " " + (string)alarm.Attribute("Display"), Tag = new globalAlarmid { alarmid = id, unit_id = unitID } });
            }
        }

        /// <summary>
        /// ユニットのストラクチャリストの要素（取得できなければ無し）
        /// </summary>
        private IEnumerable<XElement> Elements(int type, int unitID, string name)
        {
            ResultDat res = info.getStructureList(type, 0, unitID);
            // Only error code -1 counts as failure; any other code leads to parsing XmlData, and
            // Descendants finds matching elements at any depth.
            return res.ErrorCode == -1 ? Enumerable.Empty<XElement>() : XElement.Parse(res.XmlData).Descendants(name);
        }

        /// <summary>
        /// 一覧で選ばれている項目（一覧の順）
        /// </summary>
        private static IEnumerable<ListBoxItem> Selected(ListBox list)
        {
            // Lazily evaluated in list order; callers call ToList at once, so later changes to the
            // selection do not affect a query already built.
            return list.Items.Cast<ListBoxItem>().Where(item => item.IsSelected);
        }

        /// <summary>
        /// カンマ区切りの語（空は除く）
        /// </summary>
        private static List<string> Words(string text)
        {
            // Blank pieces are dropped after trimming: for example, "a, ,b," gives ["a", "b"], and
            // an empty string gives an empty list.
            return text.Split(',').Select(word => word.Trim()).Where(word => word.Length > 0).ToList();
        }
        #endregion
    }
}
