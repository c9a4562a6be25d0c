/*
 * Describes each settings-screen value kept in the registry under RegRoot plus the item's key, and
 * the fixed item sets for each screen. A screen calls Read on each item to load Stored and Value,
 * lets the user edit Value, then passes the items to WriteChanged. WriteChanged writes only the
 * items whose Value differs from Stored and passes IsValid, and returns the ones it wrote. Numeric
 * items give Default, Min and Max to getRegData when read and are range-checked by IsValid before
 * writing. Text items are never range-checked. ClsSetupItems builds new arrays and items on every
 * call, so each screen edits its own objects.
 */
using System.Collections.Generic;
using ASM970.Lib.RegistryAccess;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// 設定画面の1項目：レジストリ SOFTWARE\Lorvolin\ASM970\{Key} の値 {Name}。
    /// 数値項目は既定値と範囲（Window1 が読む時と同じ）を持ち、文字列項目の既定値は空文字
    /// </summary>
    public class ClsSetupItem
    {
        #region 定数
        /// <summary>
        /// 設定のレジストリキー
        /// </summary>
        public const string RegRoot = @"SOFTWARE\Lorvolin\ASM970\";
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 数値項目
        /// </summary>
        /// <param name="key">キー（RegRoot 以下）</param>
        /// <param name="name">値の名前</param>
        /// <param name="defaultValue">既定値</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="choices">選択肢の表示名（min から順、無い場合は数値を表示）</param>
        public ClsSetupItem(string key, string name, int defaultValue, int min, int max, params string[] choices)
        {
            Key = key;
            Name = name;
            Default = defaultValue;
            Min = min;
            Max = max;
            // An empty params array is stored as null, so Choices == null means the number itself
            // is shown; otherwise index 0 belongs to Min, e.g. BuzzerMode with Min 0 shows
            // "Continuous" for 2.
            Choices = (choices.Length > 0) ? choices : null;
        }

        /// <summary>
        /// 文字列項目
        /// </summary>
        /// <param name="key">キー（RegRoot 以下）</param>
        /// <param name="name">値の名前</param>
        public ClsSetupItem(string key, string name)
        {
            Key = key;
            Name = name;
            // Default, Min and Max stay 0 and Choices stays null; IsText alone makes IsValid
            // accept any value.
            IsText = true;
        }
        #endregion

        #region プロパティ
        /// <summary>キー（RegRoot 以下）</summary>
        public string Key { get; private set; }

        /// <summary>値の名前（変更通知 RecvArg.MyMes にもなる）</summary>
        public string Name { get; private set; }

        /// <summary>既定値</summary>
        public int Default { get; private set; }

        /// <summary>最小値</summary>
        public int Min { get; private set; }

        /// <summary>最大値</summary>
        public int Max { get; private set; }

        /// <summary>選択肢の表示名（null:数値）</summary>
        public string[] Choices { get; private set; }

        /// <summary>文字列項目か</summary>
        public bool IsText { get; private set; }

        /// <summary>画面の値</summary>
        public string Value { get; set; }

        /// <summary>レジストリの値（最後に読んだか書いた値）</summary>
        public string Stored { get; private set; }

        /// <summary>画面の値が変更されているか</summary>
        public bool IsChanged
        {
            // This is a plain string comparison, so "05" against a stored "5" counts as changed;
            // WriteChanged then writes 5 and sets the text back to "5". Before Read both are null,
            // so the item counts as unchanged.
            get { return Value != Stored; }
        }

        /// <summary>画面の値が書き込める値か（数値項目は範囲内の整数）</summary>
        public bool IsValid
        {
            get
            {
                int value;
                // TryParse fails on null, empty or non-integer text; e.g. Download (5 to 30)
                // rejects "4" and accepts "30".
                return IsText || (int.TryParse(Value, out value) && Min <= value && value <= Max);
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// レジストリから読み、画面の値もその値にする（無いか範囲外の値は既定値になる）
        /// </summary>
        /// <param name="reg">レジストリアクセス</param>
        public void Read(ClsRegAccess reg)
        {
            // The numeric result is turned into text so Stored can be compared directly with the
            // screen's Value.
            Stored = IsText ? reg.getRegData(RegRoot + Key, Name, string.Empty) : reg.getRegData(RegRoot + Key, Name, Default, Min, Max).ToString();
            // Setting Value to Stored leaves IsChanged false right after reading.
            Value = Stored;
        }

        /// <summary>
        /// 変更された項目を書き込む。書き込めない値の項目は書かずに画面の値をレジストリの値へ戻す
        /// </summary>
        /// <param name="items">項目</param>
        /// <param name="reg">レジストリアクセス</param>
        /// <returns>書き込んだ項目</returns>
        public static List<ClsSetupItem> WriteChanged(IEnumerable<ClsSetupItem> items, ClsRegAccess reg)
        {
            List<ClsSetupItem> written = new List<ClsSetupItem>();
            foreach (ClsSetupItem item in items)
            {
                // Unchanged items are neither written nor returned, so callers announce only real
                // changes.
                if (!item.IsChanged)
                {
                    continue;
                }
                if (!item.IsValid)
                {
                    // An invalid edit is discarded: the screen value goes back to the registry
                    // value and the item is not returned.
                    item.Value = item.Stored;
                    continue;
                }
                if (item.IsText)
                {
                    reg.setRegData(RegRoot + item.Key, item.Name, item.Value);
                }
                else
                {
                    // IsValid has already parsed this same text as an integer within Min and Max.
                    int value = int.Parse(item.Value);
                    reg.setRegData(RegRoot + item.Key, item.Name, value);
                    // Re-formatting normalizes the text, e.g. "007" becomes "7", so Stored matches
                    // what was written.
                    item.Value = value.ToString();
                }
                // After this, IsChanged is false, so a second WriteChanged call skips the item.
                item.Stored = item.Value;
                written.Add(item);
            }
            // The list keeps the order of items and is empty when nothing was written.
            return written;
        }
        #endregion
    }

    /// <summary>
    /// 各設定画面の項目（名前は Window1.stWindow_MySetRegistMes が振り分ける名前）
    /// </summary>
    public static class ClsSetupItems
    {
        #region 選択肢
        /// <summary>0:Off 1:On</summary>
        private static readonly string[] OnOff = { "Off", "On" };
        #endregion

        #region 画面毎の項目
        /// <summary>
        /// システム（Window1.opeGetDataSystem が読む）
        /// </summary>
        public static ClsSetupItem[] Sys()
        {
            // Language allows 0 to 3 and has four names, one per value; Monitor Enabled (0 to 4)
            // has no names and is edited as a number.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("System", "Language", 0, 0, 3, "English", "Chinese", "English (US)", "English (GB)"),
                new ClsSetupItem("System", "Day Format", 0, 0, 4, "dd/MM/yy", "dd/MMM/yy", "MM/dd/yy", "MMM/dd/yy", "yy/MM/dd"),
                new ClsSetupItem("System", "Time Format", 0, 0, 1, "HH:mm:ss", "hh:mm:ss tt"),
                new ClsSetupItem("System", "Monitor Enabled", 1, 0, 4),
                new ClsSetupItem("System", "Download", 30, 5, 30),
                new ClsSetupItem("System", "MonitorTree Style", 0, 0, 1),
                new ClsSetupItem("System", "CamereTree Style", 0, 0, 2),
                new ClsSetupItem("System", "FtpInterval", 60, 10, 720),
            };
        }

        /// <summary>
        /// モニタ表示（モニタウィンドウが読む。FitMode は Window1 も読む）
        /// </summary>
        public static ClsSetupItem[] Mon()
        {
            // ImageSize (0 to 2), BorderColor (0 to 7) and Disp Mode have no choice names and are
            // shown as numbers.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Monitor", "ImageSize", 0, 0, 2),
                new ClsSetupItem("Monitor", "BorderColor", 0, 0, 7),
                new ClsSetupItem("Monitor", "PrivacyMask", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "FitMode", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "Disp Mode", 0, 0, 1),
                new ClsSetupItem("Monitor", "FisheyeDisplay", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "DigitalZoomMode", 0, 0, 1, OnOff),
            };
        }

        /// <summary>
        /// デコード性能（モニタウィンドウが読む。H264ColorRangeMode は App が初期値を書く）
        /// </summary>
        public static ClsSetupItem[] Perf()
        {
            // These share the Monitor key with Mon and VE, but all the value names differ, so no
            // two items write the same registry value.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Monitor", "SmoothFastPlayback", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "UseAsDecoder", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "ASR500SmoothLive", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "TransIntervalMode", 0, 0, 1),
                new ClsSetupItem("Monitor", "DecBufferNum", 3, 1, 10),
                new ClsSetupItem("Monitor", "Quick Sync Video", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "H264ColorRangeMode", 0, 0, 1, "Limited", "Full"),
            };
        }

        /// <summary>
        /// アラーム（Window1.opeGetDataAlarm と再生の前時間）
        /// </summary>
        public static ClsSetupItem[] Alm()
        {
            // BuzzerMode defaults to 1, which shows as "Timed"; BuzzerTime accepts 1 to 10 with
            // default 3.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Alarm", "BuzzerMode", 1, 0, 2, "Off", "Timed", "Continuous"),
                new ClsSetupItem("Alarm", "BuzzerTime", 3, 1, 10),
                new ClsSetupItem("Alarm", "Map", 0, 0, 1, OnOff),
                new ClsSetupItem("Alarm", "PlaybackPreTime", 5, 0, 30),
            };
        }

        /// <summary>
        /// マップ（CamMapLink は Window1、IconWidth はマップパネルが読む）
        /// </summary>
        public static ClsSetupItem[] Map()
        {
            // IconWidth accepts 16 to 64 with default 32; e.g. 70 fails IsValid, so WriteChanged
            // puts the stored value back.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Map", "CamMapLink", 0, 0, 1, OnOff),
                new ClsSetupItem("Map", "IconWidth", 32, 16, 64),
            };
        }

        /// <summary>
        /// 外部アプリケーション（Window1.setupExternalApplication / opeExternalApplication が読む）
        /// </summary>
        public static ClsSetupItem[] App()
        {
            // Text items: any string, empty included, passes IsValid and is written as it stands.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Application", "ExtAppTitle"),
                new ClsSetupItem("Application", "AppFilePath"),
                new ClsSetupItem("Application", "IconFilePath"),
            };
        }

        /// <summary>
        /// 顔照合（Window1.FM_SetRegData と顔ポップアップ）
        /// </summary>
        public static ClsSetupItem[] Face()
        {
            // PopupDisp is shown here but lives under the Alarm key, so writing it changes the
            // value every Alarm reader sees; Alm does not list it, so no two screens share it.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("FaceMatching", "AutoDisp", 0, 0, 1, OnOff),
                new ClsSetupItem("FaceMatching", "SimilarityDisp", 0, 0, 1, OnOff),
                new ClsSetupItem("FaceMatching", "ReportDisp", 0, 0, 1, OnOff),
                new ClsSetupItem("FaceMatching", "StartMonitor", 0, 0, 4),
                new ClsSetupItem("FaceMatching", "ConfirmAlmDel", 1, 0, 1, OnOff),
                new ClsSetupItem("FaceMatching", "GetLatestAlarm", 1, 0, 1, OnOff),
                new ClsSetupItem("Alarm", "PopupDisp", 1, 0, 1, OnOff),
            };
        }

        /// <summary>
        /// 視認性改善（モニタウィンドウが読む）
        /// </summary>
        public static ClsSetupItem[] VE()
        {
            // The level accepts 1 to 5 with default 3 and has no choice names.
            return new ClsSetupItem[]
            {
                new ClsSetupItem("Monitor", "VisibilityEnhancement", 0, 0, 1, OnOff),
                new ClsSetupItem("Monitor", "VisibilityEnhancementLevel", 3, 1, 5),
            };
        }
        #endregion
    }
}
