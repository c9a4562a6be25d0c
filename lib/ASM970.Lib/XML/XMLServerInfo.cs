/*
 * Reads configuration from an HTTP settings server at IpAddr:PortNo and mirrors the documents in a
 * per-server local cache folder under the same relative paths. Server information is loaded once
 * through the private ServerInfo getter, which every license, user, controller and model query
 * goes through. Structure lists are read cache-first by getStructureList and searched by
 * findDevice, while health and recorder status documents are always fetched, and only the copies
 * written back are read locally. makePathXMLFiles must run first, because every cache path is
 * built from the folder it sets. A timer started by DBChecker or DBCheckerLocal polls DBVersion,
 * swaps in the new server info, drops unit caches and raises onDBupdate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.TransObject;

namespace ASM970.Lib.XML
{
    /// <summary>
    /// XML設定サーバ（IpAddr:PortNo、HTTP）の設定を読むクラス。
    /// 取得したXMLはサーバと同じ相対パスでローカルのキャッシュフォルダに保持する。
    /// サーバ上の文書:
    ///   serverinfo.xml              &lt;ServerInfo DBVersion UnitID GlobalCamNumbering IsGlobal UtcOffset&gt;
    ///                               （子要素 License / Controller / User / Model）
    ///   {UnitID}/structure{種別}.xml ストラクチャリスト
    ///   {UnitID}/healthcheck.xml 他  機器状態（毎回サーバから取得）
    /// </summary>
    public class XMLServerInfo
    {
        #region 定数・列挙
        /// <summary>
        /// パネル表示状態の種別（makeFile / getOpenMode）
        /// </summary>
        public enum PANEL_DISP_TYPE
        {
            /// <summary>左パネル</summary>
            LEFT = 0,
            /// <summary>右パネル</summary>
            RIGHT = 1,
            /// <summary>下パネル</summary>
            UNDER = 2,
            /// <summary>ウィンドウ状態</summary>
            STATE = 3,
        }

        /// <summary>
        /// ストラクチャリスト種別
        /// </summary>
        public enum STRUCTURE_TYPE
        {
            /// <summary>カメラ構成</summary>
            CAMERA_STROCTURE = 4,
        }

        /// <summary>サーバ情報文書</summary>
        private const string ServerInfoFile = "serverinfo.xml";

        /// <summary>機器状態文書（ユニット毎）</summary>
        private const string HealthFile = "healthcheck.xml";

        /// <summary>最新録画装置状態文書（ユニット毎）</summary>
        private const string LatestRecorderFile = "latestrecorder.xml";

        /// <summary>録画装置履歴文書（ユニット毎）</summary>
        private const string RecHistoryFile = "rechistory.xml";

        /// <summary>パネル表示状態（ローカルのみ）</summary>
        private const string PanelFile = "panel.xml";

        /// <summary>モニタ画面状態（ローカルのみ）</summary>
        private const string MonitorFile = "monitor.xml";

        /// <summary>HTTPタイムアウト(ms)</summary>
        private const int HttpTimeout = 5000;

        /// <summary>DB更新確認の周期(ms)</summary>
        private const int DBCheckInterval = 10000;
        #endregion

        #region メンバ
        /// <summary>キャッシュフォルダ</summary>
        private string m_CacheDir;

        /// <summary>読み込み済みのサーバ情報（未読込はnull）</summary>
        private XElement m_ServerInfo;

        /// <summary>キャッシュファイル操作の排他</summary>
        private readonly object m_Lock = new object();

        /// <summary>DB更新確認タイマ</summary>
        private Timer m_DBTimer;

        /// <summary>サーバDB更新監視</summary>
        private bool m_DBChecker;

        /// <summary>DB更新時のキャッシュ破棄</summary>
        private bool m_DBCheckerLocal;

        /// <summary>生成したスレッド（画面）の同期コンテキスト。onDBupdate はここで通知する</summary>
        private readonly SynchronizationContext m_Context = SynchronizationContext.Current;
        #endregion

        #region イベント
        /// <summary>
        /// サーバのデータベースが更新された（serverinfo.xml の DBVersion が変わった）
        /// </summary>
        public event EventHandler onDBupdate;
        #endregion

        #region 接続設定
        /// <summary>サーバのIPアドレス</summary>
        public string IpAddr { get; set; }

        /// <summary>サーバのポート番号</summary>
        public int PortNo { get; set; }

        /// <summary>ログインユーザID（User要素を選ぶ）</summary>
        public int UserID { get; set; }

        /// <summary>コントローラID（Controller要素を選ぶ）</summary>
        public int ControllerID { get; set; }

        /// <summary>makeFile(MonitorState) で書くモニタウィンドウ番号（1から）</summary>
        public int MonitorWindowNumber { get; set; }

        /// <summary>モニタウィンドウ数（makeFile(MonitorState) はこれを超える番号を残さない）</summary>
        public int CCNumber { get; set; }

        /// <summary>
        /// サーバDB更新監視（trueの間、DB更新を onDBupdate で通知する）
        /// </summary>
        public bool DBChecker
        {
            get { return m_DBChecker; }
            // setDBTimer only creates the timer when the first flag turns on and disposes it when
            // both flags are off. Turning on a second flag while the timer runs does not restart
            // it.
            set { m_DBChecker = value; setDBTimer(); }
        }

        /// <summary>
        /// DB更新時のキャッシュ破棄（trueの間、DB更新でキャッシュしたストラクチャリストを捨てる）
        /// </summary>
        public bool DBCheckerLocal
        {
            get { return m_DBCheckerLocal; }
            // Shares the timer with DBChecker; with only this flag on, checkDB drops unit caches
            // but never raises onDBupdate.
            set { m_DBCheckerLocal = value; setDBTimer(); }
        }
        #endregion

        #region キャッシュフォルダ
        /// <summary>
        /// 接続先（IpAddr:PortNo）のキャッシュフォルダを決める
        /// </summary>
        public void makePathXMLFiles()
        {
            m_CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Lorvolin", "ASM970", "XML", IpAddr + "_" + PortNo.ToString());
        }

        /// <summary>
        /// 接続先変更後にキャッシュフォルダを決め直す
        /// </summary>
        public void recoverPathXMLFiles()
        {
            // Only recomputes the folder; m_ServerInfo stays loaded, so recoverServerInfo is also
            // needed before the next query reaches the new server.
            makePathXMLFiles();
        }

        /// <summary>
        /// 接続先変更後にサーバ情報を読み直す（次の参照で新しいサーバから取得する）
        /// </summary>
        public void recoverServerInfo()
        {
            // The getter reads the cache from m_CacheDir before fetching, so recoverPathXMLFiles
            // should run first; otherwise the old server's cached serverinfo.xml is compared and
            // reused.
            m_ServerInfo = null;
        }

        /// <summary>
        /// キャッシュフォルダを全て削除する
        /// </summary>
        public void clearCacheFile()
        {
            // Removes the whole folder, including panel.xml and monitor.xml, unlike
            // dropUnitCaches, which keeps top-level files. The next cache write recreates the
            // folders.
            lock (m_Lock)
            {
                if (Directory.Exists(m_CacheDir))
                {
                    Directory.Delete(m_CacheDir, true);
                }
            }
        }
        #endregion

        #region ストラクチャリスト
        /// <summary>
        /// ストラクチャリストを取得する（キャッシュにあればキャッシュ、無ければサーバから取得して保持）。
        /// 種別 0:ユニット 4:カメラ 5:録画装置(VideoChnl) 7:アラーム 8:火災表示器
        /// </summary>
        /// <param name="type">種別</param>
        /// <param name="subID">副番号（呼び出し側は常に0、未使用）</param>
        /// <param name="unitID">ユニットID</param>
        /// <returns>結果（取得できない場合 ErrorCode -1）</returns>
        public ResultDat getStructureList(int type, int subID, int unitID)
        {
            ResultDat dat = new ResultDat();
            // This relative path serves as both the server URL path and the cache path; for
            // example, unitID 3 and type 4 give 3/structure4.xml.
            string path = unitID.ToString() + "/structure" + type.ToString() + ".xml";
            // A cached copy is used without any server call, so server changes only appear after
            // DeleteStructureList, dropUnitCaches or clearCacheFile removes it.
            string xml = readCache(path);
            if (xml == null)
            {
                xml = fetch(path);
                if (xml != null)
                {
                    // Only a successful fetch is cached, so a failed fetch is tried again on the
                    // next call.
                    writeCache(path, xml);
                }
            }
            // Any non-null text counts as found. The content is not parsed here, so malformed XML
            // still gets ErrorCode 0 and only appears missing to callers that go through parse.
            if (xml != null)
            {
                dat.ErrorCode = 0;
                dat.XmlData = xml;
            }
            return dat;
        }

        /// <summary>
        /// キャッシュしたストラクチャリストを削除する（次の取得でサーバから読み直す）
        /// </summary>
        /// <param name="type">種別</param>
        /// <param name="subID">副番号（未使用）</param>
        /// <param name="unitID">ユニットID</param>
        public void DeleteStructureList(int type, int subID, int unitID)
        {
            lock (m_Lock)
            {
                // Builds the same path as getStructureList and works under the cache lock, so the
                // delete cannot interleave with a read or write.
                string file = cachePath(unitID.ToString() + "/structure" + type.ToString() + ".xml");
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// カメラの録画装置の論理ID
        /// </summary>
        /// <returns>録画装置ID（無い場合 -1）</returns>
        public int getRecorderID(short unitID, int cameraID)
        {
            // Finds the VideoChnl whose CameraLID matches; the recorder ID is the LogicalID on its
            // parent element. A missing or non-numeric LogicalID also gives -1.
            XElement chnl = findDevice((int)CtrlXmlCode.STRUCTURE_EN_2, unitID, "VideoChnl", "CameraLID", cameraID);
            int id;
            return (chnl != null && int.TryParse((string)chnl.Parent.Attribute("LogicalID"), out id)) ? id : -1;
        }

        /// <summary>
        /// カメラを録画する録画装置チャネルの接続情報（見つからない場合はnull）。
        /// DeviceType はアナログカメラ（IPA無し）なら Analog、それ以外は録画装置の SWType
        /// </summary>
        public clsRecorder getRecorderInfo(int unitID, int cameraID)
        {
            // Uses the same VideoChnl search as getRecorderID; the parent element carries the
            // recorder's connection attributes.
            XElement chnl = findDevice((int)CtrlXmlCode.STRUCTURE_EN_2, unitID, "VideoChnl", "CameraLID", cameraID);
            if (chnl == null)
            {
                return null;
            }
            XElement rec = chnl.Parent;
            int swType;
            // The camera counts as analog when its Camera element is missing or has an empty IPA.
            // An unknown camera that still has a recorder channel is therefore reported as analog.
            bool analog = string.IsNullOrEmpty((string)findDevice((int)STRUCTURE_TYPE.CAMERA_STROCTURE, unitID, "Camera", "LogicalID", cameraID)?.Attribute("IPA"));
            // Chnl is read with an explicit int conversion, so it must be present and numeric or
            // the conversion throws. An absent Port gives 0, absent strings stay null, and a
            // non-numeric SWType falls back to DeviceType.UNKNOWN.
            return new clsRecorder
            {
                ChNo = (int)chnl.Attribute("Chnl"),
                DeviceType = analog ? (int)DeviceType.Analog : (int.TryParse((string)rec.Attribute("SWType"), out swType) ? swType : (int)DeviceType.UNKNOWN),
                Model = (string)rec.Attribute("Model"),
                IPAddr = (string)rec.Attribute("IPA"),
                PortNo = (int?)rec.Attribute("Port") ?? 0,
                UserName = (string)rec.Attribute("Username"),
                PassWD = (string)rec.Attribute("Password"),
            };
        }

        /// <summary>
        /// カメラの "IPA:Port"（アナログカメラ・不明は空文字）
        /// </summary>
        public string getCamIPAndPort(short unitID, int logicalID)
        {
            // Both getters parse a structure list on every call. A missing device or an absent or
            // empty IPA gives an empty string.
            return ipAndPort(findDevice((int)STRUCTURE_TYPE.CAMERA_STROCTURE, unitID, "Camera", "LogicalID", logicalID));
        }

        /// <summary>
        /// 録画装置の "IPA:Port"（不明は空文字）
        /// </summary>
        public string getRecIPAndPort(short unitID, int logicalID)
        {
            return ipAndPort(findDevice((int)CtrlXmlCode.STRUCTURE_EN_2, unitID, "Recorder", "LogicalID", logicalID));
        }
        #endregion

        #region サーバ情報
        /// <summary>自ユニットID</summary>
        public short UnitID
        {
            get
            {
                short id;
                // Reading ServerInfo may trigger the first HTTP fetch. A missing or non-numeric
                // UnitID leaves id at 0.
                short.TryParse((string)ServerInfo.Attribute("UnitID"), out id);
                return id;
            }
        }

        /// <summary>全ユニットのID（ユニット構成より）</summary>
        public List<short> UnitIdList
        {
            get
            {
                List<short> list = new List<short>();
                // The unit structure list is stored under this unit's own folder. Descendants
                // collects Unit elements at any depth, and non-numeric IDs are skipped.
                XElement root = parse(getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, UnitID).XmlData);
                if (root != null)
                {
                    foreach (XElement unit in root.Descendants("Unit"))
                    {
                        short id;
                        if (short.TryParse((string)unit.Attribute("UnitID"), out id))
                        {
                            list.Add(id);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>自ユニットのメインサーバIPアドレス</summary>
        public string MainIPA
        {
            // Parses the unit structure list on each access and picks the Unit element carrying
            // this unit's ID. A missing element or attribute gives an empty string.
            get { return (string)findDevice((int)ClsConstXML.XmlStructurType.UnitStructure, UnitID, "Unit", "UnitID", UnitID)?.Attribute("MainIPA") ?? string.Empty; }
        }

        /// <summary>自ユニットのバックアップサーバIPアドレス</summary>
        public string BackUpIPA
        {
            get { return (string)findDevice((int)ClsConstXML.XmlStructurType.UnitStructure, UnitID, "Unit", "UnitID", UnitID)?.Attribute("BackupIPA") ?? string.Empty; }
        }

        /// <summary>グローバルカメラ番号設定（"1" など）</summary>
        public string GlobalCamNumbering
        {
            get { return (string)ServerInfo.Attribute("GlobalCamNumbering") ?? string.Empty; }
        }

        /// <summary>グローバル番号（カメラIDにユニット番号を含めない）</summary>
        public bool isGlobal
        {
            get { return flag(ServerInfo, "IsGlobal"); }
        }

        /// <summary>
        /// UTC をサーバの現地時刻（ServerInfo@UtcOffset 分）に変換する
        /// </summary>
        /// <returns>UtcOffset が読めない場合 false</returns>
        public bool getLocalTimeFromXMLs(DateTime utcTime, out DateTime localTime)
        {
            int offset;
            // A missing or non-numeric UtcOffset leaves offset at 0, so the UTC value comes back
            // unshifted but marked Unspecified. For example, UtcOffset 540 turns 03:00 UTC into
            // 12:00.
            bool ok = int.TryParse((string)ServerInfo.Attribute("UtcOffset"), out offset);
            localTime = DateTime.SpecifyKind(utcTime.AddMinutes(offset), DateTimeKind.Unspecified);
            return ok;
        }

        /// <summary>
        /// コントローラ（サーバ）の日時（HTTP応答の Date、取得できない場合は空文字）
        /// </summary>
        public string getControllerDate
        {
            get
            {
                try
                {
                    // Each access sends a new request for serverinfo.xml only to read the Date
                    // header, which is returned as raw header text. The body is neither read nor
                    // cached.
                    using (WebResponse res = createRequest(ServerInfoFile).GetResponse())
                    {
                        return res.Headers[HttpResponseHeader.Date] ?? string.Empty;
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
        #endregion

        #region ライセンス（License要素）
        /// <summary>火災監視</summary>
        public bool IsFireAlarmControl { get { return flag(ServerInfo.Element("License"), "FireAlarmControl"); } }

        /// <summary>顔認証</summary>
        public bool IsFaceMatchingControl { get { return flag(ServerInfo.Element("License"), "FaceMatchingControl"); } }

        /// <summary>顔登録</summary>
        public bool IsFaceRegControl { get { return flag(ServerInfo.Element("License"), "FaceRegControl"); } }

        /// <summary>顔検索</summary>
        public bool IsFaceSearchControl { get { return flag(ServerInfo.Element("License"), "FaceSearchControl"); } }

        /// <summary>魚眼カメラ</summary>
        public bool IsFisheyeControl { get { return flag(ServerInfo.Element("License"), "FisheyeControl"); } }

        /// <summary>視認性改善</summary>
        public bool IsVisibilityEnhancementLicense { get { return flag(ServerInfo.Element("License"), "VisibilityEnhancement"); } }
        #endregion

        #region コントローラ設定（Controller要素）
        /// <summary>起動時のグループプリセットID（0:無し）</summary>
        public short startupGPresetID
        {
            get
            {
                short id;
                // Controller is null when no element matches ControllerID; the null attribute then
                // fails TryParse and 0 is returned.
                short.TryParse((string)Controller?.Attribute("StartupGPresetID"), out id);
                return id;
            }
        }

        /// <summary>簡易操作ウィンドウボタンを表示する</summary>
        public bool IsSimpleOperationWindow { get { return flag(Controller, "SimpleOperationWindow"); } }
        #endregion

        #region ユーザ権限（User要素）
        /// <summary>ダウンロード権限（"0":許可、ユーザが無い場合 "1"）</summary>
        public string Download { get { return (string)User?.Attribute("Download") ?? "1"; } }

        /// <summary>エリア変更権限（"0":許可、ユーザが無い場合 "1"）</summary>
        public string AreaChange { get { return (string)User?.Attribute("AreaChange") ?? "1"; } }

        /// <summary>セットアップ権限</summary>
        public bool IsASM970Setup { get { return flag(User, "ASM970Setup"); } }

        /// <summary>警戒/解除権限</summary>
        public bool IsALMArmDis { get { return flag(User, "ALMArmDis"); } }

        /// <summary>全警戒/全解除権限</summary>
        public bool IsALMArmDisAll { get { return flag(User, "ALMArmDisAll"); } }

        /// <summary>視認性改善の操作権限</summary>
        public bool IsVisibilityEnhancementAuthority { get { return flag(User, "VisibilityEnhancement"); } }
        #endregion

        #region 機種情報（Model要素）
        /// <summary>マルチキャスト自動開始する機種</summary>
        public List<string> MultiCastAutoStart { get { return models("MultiCastAutoStart"); } }

        /// <summary>i-PRO 対応機種</summary>
        public List<string> getIPROSUPPORT { get { return models("IPRO"); } }

        /// <summary>プライバシーマスク対応機種</summary>
        public List<string> getPrivacyMask { get { return models("PrivacyMask"); } }

        /// <summary>ドラッグズーム対応機種</summary>
        public List<string> getIProForDragzoom { get { return models("DragZoom"); } }

        /// <summary>画質調整対応機種</summary>
        public List<string> getImageInfoList { get { return models("ImageInfo"); } }

        /// <summary>魚眼対応機種</summary>
        public List<string> getFisheyeSupportModel { get { return models("Fisheye"); } }

        /// <summary>
        /// 機種毎の音声受信・送信方式（Model@AudioRecep / AudioTrans）
        /// </summary>
        public void getIPROAudio(ref Dictionary<string, string> audioRecep, ref Dictionary<string, string> audioTrans)
        {
            // Both dictionaries must be non-null. Entries are keyed by Model@Name and added or
            // overwritten, so a later Model with the same name wins, and keys not named in the
            // document are kept.
            foreach (XElement model in ServerInfo.Elements("Model"))
            {
                string name = (string)model.Attribute("Name");
                // Only attributes that exist are copied, so a model lacking one keeps whatever
                // value the caller already held for it.
                if (model.Attribute("AudioRecep") != null)
                {
                    audioRecep[name] = (string)model.Attribute("AudioRecep");
                }
                if (model.Attribute("AudioTrans") != null)
                {
                    audioTrans[name] = (string)model.Attribute("AudioTrans");
                }
            }
        }
        #endregion

        #region 機器状態
        /// <summary>機器状態 &lt;HealthCheck&gt;（取得できない場合は空文字）</summary>
        public string getHealthCheckStatus(short unitID) { return fetch(unitID.ToString() + "/" + HealthFile) ?? string.Empty; }

        /// <summary>最新の録画装置状態 &lt;MainRecorder&gt;</summary>
        public string getLatestRecorderStatus(short unitID) { return fetch(unitID.ToString() + "/" + LatestRecorderFile) ?? string.Empty; }

        /// <summary>録画装置履歴 &lt;RecHistory&gt;</summary>
        public string getRecorderHistory(short unitID) { return fetch(unitID.ToString() + "/" + RecHistoryFile) ?? string.Empty; }

        /// <summary>バックアップ録画装置 &lt;BackupRecorder&gt;</summary>
        public string getBackupRecorder(short unitID) { return fetch(unitID.ToString() + "/backuprecorder.xml") ?? string.Empty; }

        /// <summary>ASR500 のカメラID対応 &lt;VideoChnl Chnl ASR500CamID CameraLID&gt;</summary>
        public string getASR500CameraID(short unitID) { return fetch(unitID.ToString() + "/asr500camera.xml") ?? string.Empty; }

        /// <summary>VI-SVR のカメラID対応 &lt;VideoChnl Chnl VISVRCamID CameraLID&gt;</summary>
        public string getVISVRCameraID(short unitID) { return fetch(unitID.ToString() + "/visvrcamera.xml") ?? string.Empty; }

        /// <summary>
        /// 受信した機器状態をローカルに保存する（次回の変化判定に使う）
        /// </summary>
        public void writeHealthCheckStatus(short unitID, string xml)
        {
            // Overwrites the stored copy, and the getHlsSts methods compare against the last
            // written document rather than the last fetched one. Any comparison must therefore
            // happen before this call.
            writeCache(unitID.ToString() + "/" + HealthFile, xml);
        }

        /// <summary>
        /// 受信した録画装置状態と履歴をローカルに保存する
        /// </summary>
        public void writeRecorderStatus(short unitID, string latestRecorder, string recHistory)
        {
            // Both documents are stored under the unit's folder, which dropUnitCaches deletes when
            // DBVersion changes.
            writeCache(unitID.ToString() + "/" + LatestRecorderFile, latestRecorder);
            writeCache(unitID.ToString() + "/" + RecHistoryFile, recHistory);
        }

        /// <summary>
        /// 前回保存したカメラの機器状態
        /// </summary>
        /// <returns>見つかった場合 true</returns>
        public bool getHlsStsCamFromXML(short unitID, int logicalID, out int status)
        {
            return savedHealth(unitID, "Camera", logicalID, out status);
        }

        /// <summary>
        /// 前回保存した録画装置の機器状態
        /// </summary>
        /// <returns>見つかった場合 true</returns>
        public bool getHlsStsRecFromXML(short unitID, int logicalID, out int status)
        {
            return savedHealth(unitID, "Recorder", logicalID, out status);
        }

        /// <summary>
        /// ASR500 テーブル（UnitID, Chnl, ASR500CamID, IPA, ASCCamLID）から録画装置のチャネルのカメラIDを引く
        /// </summary>
        /// <returns>カメラID（無い場合は空文字）</returns>
        public static string getASR500CameraID(short chnl, string ipa, DataTable table)
        {
            // Chnl is matched by its decimal text and IPA by exact text; the first matching row
            // wins.
            return findCamID(chnl, ipa, table, "ASR500CamID");
        }

        /// <summary>
        /// VI-SVR テーブル（UnitID, Chnl, VISVRCamID, IPA, ASCCamLID）から録画装置のチャネルのカメラIDを引く
        /// </summary>
        /// <returns>カメラID（無い場合は空文字）</returns>
        public static string getVISVRCameraID(short chnl, string ipa, DataTable table)
        {
            return findCamID(chnl, ipa, table, "VISVRCamID");
        }
        #endregion

        #region 画面状態（ローカルのみ）
        /// <summary>
        /// パネル表示状態を保存する
        /// </summary>
        /// <param name="mode">表示モード</param>
        /// <param name="type">PANEL_DISP_TYPE</param>
        public void makeFile(int mode, int type)
        {
            // Starts a new Panel root when the file is absent or malformed. Removing the Disp of
            // the same Type before adding keeps one entry per type, so saving mode 2 for type 1
            // replaces the older Type 1 entry and leaves the others.
            XElement root = parse(readCache(PanelFile)) ?? new XElement("Panel");
            root.Elements("Disp").Where(e => (string)e.Attribute("Type") == type.ToString()).Remove();
            root.Add(new XElement("Disp", new XAttribute("Type", type), new XAttribute("Mode", mode)));
            writeCache(PanelFile, root.ToString());
        }

        /// <summary>
        /// 保存したパネル表示状態（無い場合 0）
        /// </summary>
        /// <param name="type">PANEL_DISP_TYPE</param>
        public int getOpenMode(int type)
        {
            XElement root = parse(readCache(PanelFile));
            // No file, malformed XML, no matching entry or a non-numeric Mode all give 0.
            XElement disp = root?.Elements("Disp").FirstOrDefault(e => (string)e.Attribute("Type") == type.ToString());
            int mode;
            return (disp != null && int.TryParse((string)disp.Attribute("Mode"), out mode)) ? mode : 0;
        }

        /// <summary>
        /// 保存した各モニタの画面分割状態（保存の無いモニタは1分割・1面目）
        /// </summary>
        public MonitorState getMonitorState()
        {
            MonitorState state = new MonitorState();
            XElement root = parse(readCache(MonitorFile));
            // Monitor numbers are one-based in the file and zero-based in the arrays, so No 1
            // fills index 0.
            for (int i = 0; i < MonitorState.MaxMonitorWindow; i++)
            {
                XElement mon = root?.Elements("Monitor").FirstOrDefault(e => (int)e.Attribute("No") == i + 1);
                // The int? conversion yields null for an absent attribute, and the fallback then
                // applies; a present but non-numeric value throws.
                state.ViewDiv[i] = (short?)(int?)mon?.Attribute("ViewDiv") ?? 1;
                state.DispPatern[i] = (short?)(int?)mon?.Attribute("DispPatern") ?? 0;
            }
            return state;
        }

        /// <summary>
        /// MonitorWindowNumber のモニタの画面分割状態を保存する
        /// </summary>
        public void makeFile(MonitorState state)
        {
            // MonitorWindowNumber indexes ViewDiv and DispPatern after subtracting one, so it must
            // be between 1 and the arrays' length.
            int index = MonitorWindowNumber - 1;
            XElement root = parse(readCache(MonitorFile)) ?? new XElement("MonitorState");
            // Drops this monitor's old entry and any number above CCNumber. For example, with
            // CCNumber 2, entries 1, 2 and 3, and window 1, entries 1 and 3 go, 2 stays, and a new
            // 1 is appended. Every Monitor element needs a numeric No or the cast throws.
            root.Elements("Monitor").Where(e => (int)e.Attribute("No") == MonitorWindowNumber || (int)e.Attribute("No") > CCNumber).Remove();
            root.Add(new XElement("Monitor", new XAttribute("No", MonitorWindowNumber),
                new XAttribute("ViewDiv", state.ViewDiv[index]), new XAttribute("DispPatern", state.DispPatern[index])));
            writeCache(MonitorFile, root.ToString());
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// サーバ情報（初回参照時にサーバから取得、取得できなければ License 要素を除いたキャッシュ）。
        /// DBVersion がキャッシュと違う場合はユニット毎のキャッシュを捨てる
        /// </summary>
        private XElement ServerInfo
        {
            get
            {
                // Loaded once and kept until recoverServerInfo clears it or checkDB replaces it.
                if (m_ServerInfo == null)
                {
                    // The cache is read before the server copy is written, so the old DBVersion is
                    // still available for comparison.
                    XElement cached = parse(readCache(ServerInfoFile));
                    XElement info = parse(fetch(ServerInfoFile));
                    if (info != null)
                    {
                        // A changed DBVersion means the structure lists and saved health may be
                        // stale. Two absent attributes count as equal, and a first load with no
                        // cache drops nothing.
                        if (cached != null && (string)cached.Attribute("DBVersion") != (string)info.Attribute("DBVersion"))
                        {
                            dropUnitCaches();
                        }
                        // The fresh document replaces the cache even when the version is
                        // unchanged.
                        writeCache(ServerInfoFile, info.ToString());
                    }
                    else if (cached != null)
                    {
                        // ライセンスはサーバの応答からだけ読む（応答が無ければどの機能も無効）
                        cached.Elements("License").Remove();
                    }
                    // Tries the server copy first, then the cache, then an empty ServerInfo
                    // element, so callers never get null and every flag reads false.
                    m_ServerInfo = info ?? cached ?? new XElement("ServerInfo");
                }
                return m_ServerInfo;
            }
        }

        /// <summary>このコントローラの Controller 要素</summary>
        private XElement Controller
        {
            // The ID is compared as decimal text, so an attribute such as 05 does not match 5. No
            // match gives null, which flag and the ?. accesses treat as absent.
            get { return ServerInfo.Elements("Controller").FirstOrDefault(e => (string)e.Attribute("ControllerID") == ControllerID.ToString()); }
        }

        /// <summary>ログインユーザの User 要素</summary>
        private XElement User
        {
            // Same text comparison as Controller; with no matching user, Download and AreaChange
            // fall back to 1 and every permission flag is false.
            get { return ServerInfo.Elements("User").FirstOrDefault(e => (string)e.Attribute("UserID") == UserID.ToString()); }
        }

        /// <summary>
        /// DB更新確認タイマをフラグに合わせて開始・停止する
        /// </summary>
        private void setDBTimer()
        {
            // A due time of 0 runs the first check immediately, then one every DBCheckInterval ms
            // on a thread-pool thread.
            if ((m_DBChecker || m_DBCheckerLocal) && m_DBTimer == null)
            {
                m_DBTimer = new Timer(checkDB, null, 0, DBCheckInterval);
            }
            else if (!m_DBChecker && !m_DBCheckerLocal && m_DBTimer != null)
            {
                m_DBTimer.Dispose();
                m_DBTimer = null;
            }
        }

        /// <summary>
        /// サーバの DBVersion が変わっていれば新しいサーバ情報に替え、キャッシュ破棄・通知する
        /// </summary>
        private void checkDB(object state)
        {
            // Runs on the timer thread; an unreachable server or an unchanged DBVersion ends the
            // check with nothing changed. Comparing through ServerInfo loads it first if it is
            // still null, which itself fetches.
            XElement info = parse(fetch(ServerInfoFile));
            if (info == null || (string)info.Attribute("DBVersion") == (string)ServerInfo.Attribute("DBVersion"))
            {
                return;
            }
            // The new document becomes current before any notification, so handlers read the new
            // values.
            m_ServerInfo = info;
            // Without DBCheckerLocal the cached serverinfo.xml keeps the old DBVersion, so the
            // next fresh load through the ServerInfo getter sees the difference and drops unit
            // caches at that point.
            if (m_DBCheckerLocal)
            {
                dropUnitCaches();
                writeCache(ServerInfoFile, info.ToString());
            }
            // Posting to the context captured at construction delivers onDBupdate on the creating
            // thread. Without a context, the handler runs on the timer thread.
            if (m_DBChecker && m_Context != null)
            {
                m_Context.Post(new SendOrPostCallback(raiseDBupdate), null);
            }
            else if (m_DBChecker)
            {
                raiseDBupdate(null);
            }
        }

        /// <summary>
        /// データベース変更を通知する
        /// </summary>
        private void raiseDBupdate(object state)
        {
            // Handlers receive this instance as the sender.
            if (onDBupdate != null)
            {
                onDBupdate(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// ユニット毎のキャッシュ（ストラクチャリスト、保存した機器状態）を捨てる
        /// </summary>
        private void dropUnitCaches()
        {
            // Deletes only subfolders, which are the per-unit folders holding structure lists and
            // saved health. serverinfo.xml, panel.xml and monitor.xml at the top level survive.
            lock (m_Lock)
            {
                if (Directory.Exists(m_CacheDir))
                {
                    foreach (string dir in Directory.GetDirectories(m_CacheDir))
                    {
                        Directory.Delete(dir, true);
                    }
                }
            }
        }

        /// <summary>
        /// 前回保存した機器状態から要素の HealthStatus を読む
        /// </summary>
        private bool savedHealth(short unitID, string element, int logicalID, out int status)
        {
            status = 0;
            // Reads the copy saved by writeHealthCheckStatus and never the server. When false is
            // returned, status stays 0.
            XElement root = parse(readCache(unitID.ToString() + "/" + HealthFile));
            XElement dev = root?.Descendants(element).FirstOrDefault(e => (string)e.Attribute("LogicalID") == logicalID.ToString());
            return dev != null && int.TryParse((string)dev.Attribute("HealthStatus"), out status);
        }

        /// <summary>
        /// ストラクチャリストから属性値の一致する最初の要素を探す
        /// </summary>
        private XElement findDevice(int type, int unitID, string element, string attr, int value)
        {
            // Each call may read the cache or fetch and then parses again. Matching compares the
            // attribute text with the decimal form of value.
            XElement root = parse(getStructureList(type, 0, unitID).XmlData);
            return root?.Descendants(element).FirstOrDefault(e => (string)e.Attribute(attr) == value.ToString());
        }

        /// <summary>
        /// 機器要素の "IPA:Port"（IPA が無い場合は空文字）
        /// </summary>
        private static string ipAndPort(XElement dev)
        {
            string ipa = (string)dev?.Attribute("IPA");
            return string.IsNullOrEmpty(ipa) ? string.Empty : ipa + ":" + (string)dev.Attribute("Port");
        }

        /// <summary>
        /// カメラIDテーブルから Chnl と IPA が一致する行の列値
        /// </summary>
        private static string findCamID(short chnl, string ipa, DataTable table, string column)
        {
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // The Chnl, IPA and requested columns must exist or the row indexer throws.
                    // Values are compared as text.
                    if (row["Chnl"].ToString() == chnl.ToString() && row["IPA"].ToString() == ipa)
                    {
                        return row[column].ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Model 要素のうち属性が "1" の機種名
        /// </summary>
        private List<string> models(string attr)
        {
            // Returns the names of Model elements whose attribute is exactly 1, in document order.
            return ServerInfo.Elements("Model").Where(e => flag(e, attr)).Select(e => (string)e.Attribute("Name")).ToList();
        }

        /// <summary>
        /// 属性が "1" か
        /// </summary>
        private static bool flag(XElement element, string attr)
        {
            // Only the exact text 1 counts; a null element, a missing attribute, true or 01 all
            // give false.
            return (string)element?.Attribute(attr) == "1";
        }

        /// <summary>
        /// XML文字列を解析する（null・不正な場合は null）
        /// </summary>
        private static XElement parse(string xml)
        {
            // Empty, null and malformed input all return null, so callers treat unreadable XML as
            // missing.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                return XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// サーバ上の文書への要求を作る
        /// </summary>
        private HttpWebRequest createRequest(string path)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + IpAddr + ":" + PortNo.ToString() + "/" + path);
            // HttpTimeout bounds both the wait for the response and each stream read.
            req.Timeout = HttpTimeout;
            req.ReadWriteTimeout = HttpTimeout;
            return req;
        }

        /// <summary>
        /// サーバから文書を取得する（取得できない場合は null）
        /// </summary>
        private string fetch(string path)
        {
            try
            {
                // GetResponse throws for error status codes as well as network failures, so both
                // end as null below.
                using (WebResponse res = createRequest(path).GetResponse())
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever the response declares.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// キャッシュ内のファイルパス
        /// </summary>
        private string cachePath(string path)
        {
            // Server paths use '/', converted here so that 3/structure4.xml lands in subfolder 3
            // of m_CacheDir.
            return Path.Combine(m_CacheDir, path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// キャッシュから読む（無い場合は null）
        /// </summary>
        private string readCache(string path)
        {
            // Shares m_Lock with writeCache, DeleteStructureList, clearCacheFile and
            // dropUnitCaches, so a file is never read while it is being replaced or deleted.
            lock (m_Lock)
            {
                string file = cachePath(path);
                return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : null;
            }
        }

        /// <summary>
        /// キャッシュに書く
        /// </summary>
        private void writeCache(string path, string xml)
        {
            lock (m_Lock)
            {
                string file = cachePath(path);
                // Creates the unit subfolder on the first write; WriteAllText then replaces any
                // existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, xml, Encoding.UTF8);
            }
        }
        #endregion
    }
}
