/*
 * Reads and writes small XML setting files, each found in SpecifiedDirPath or, when that is null,
 * in the application base folder, with the path built by ClsCroppingFunc.SettingPath.
 * ClsCroppingSettings holds each camera's crop base resolution keyed as "IP address, space,
 * channel"; it loads every entry but saves one key at a time by rewriting the file.
 * ClsCroppingCommonSettings reads resolution limits that IsSupportCroppingResolution compares
 * against a camera's base size. ClsMonitorControlSettings reads one fit-mode flag. A missing file
 * gives empty or default values instead of an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.control.GUI.LPanel
{
    /// <summary>
    /// カメラ毎のクロッピング設定（SpecifiedDirPath の Cropping.xml）。
    /// &lt;Cropping&gt;&lt;Camera Key="IPアドレス チャネル" BaseWidth BaseHeight Target/&gt;&lt;/Cropping&gt;
    /// </summary>
    public class ClsCroppingSettings
    {
        /// <summary>
        /// 保存先（ファイルの Target に書き、設定を読むモニタが適用先を決める）
        /// </summary>
        public enum SaveTargetType
        {
            /// <summary>表示と microSD 記録の両方</summary>
            All = 0,
            /// <summary>カメラの microSD 記録のみ</summary>
            microSDOnly = 1,
        }

        /// <summary>設定ファイル名</summary>
        private const string FileName = "Cropping.xml";

        /// <summary>設定ファイルのフォルダ（null は実行フォルダ）</summary>
        public string SpecifiedDirPath { get; set; }

        /// <summary>設定（キー："IPアドレス チャネル"）</summary>
        public Dictionary<string, ClsCroppingInfo> Infos { get; } = new Dictionary<string, ClsCroppingInfo>();

        /// <summary>
        /// ファイルから設定を読み直す（ファイルが無ければ空）
        /// </summary>
        public void Load()
        {
            // Clearing first makes sure keys that are no longer in the file do not survive a
            // reload; if the file is missing, the dictionary stays empty.
            Infos.Clear();
            string path = ClsCroppingFunc.SettingPath(SpecifiedDirPath, FileName);
            if (!File.Exists(path))
            {
                return;
            }
            // Target is written by Save but never read back. With a duplicate Key the last element
            // wins. A missing BaseWidth or BaseHeight makes the int cast throw, which ends the
            // load with Infos only partly filled.
            foreach (XElement cam in XElement.Load(path).Elements("Camera"))
            {
                Infos[(string)cam.Attribute("Key")] = new ClsCroppingInfo
                {
                    Crop5A_ID1 = new ClsCroppingAreaInfo { BaseWidth = (int)cam.Attribute("BaseWidth"), BaseHeight = (int)cam.Attribute("BaseHeight") },
                };
            }
        }

        /// <summary>
        /// 1台分の設定をファイルへ書く（Infos に無いキーはファイルから消す）
        /// </summary>
        /// <param name="ipa">カメラのIPアドレス</param>
        /// <param name="ch">チャネル</param>
        /// <param name="target">保存先</param>
        public void Save(string ipa, string ch, SaveTargetType target)
        {
            // The key must be built exactly as Load reads it: the IP address and the channel
            // joined by a single space.
            string key = ipa + " " + ch;
            string path = ClsCroppingFunc.SettingPath(SpecifiedDirPath, FileName);
            // The existing file is loaded so that entries for other cameras are kept when the file
            // is written back.
            XElement root = File.Exists(path) ? XElement.Load(path) : new XElement("Cropping");
            // Removing before adding leaves at most one element per key. When Infos has no entry
            // for the key, or its Crop5A_ID1 is null, the save only deletes that camera.
            root.Elements("Camera").Where(e => (string)e.Attribute("Key") == key).Remove();
            ClsCroppingInfo info;
            if (Infos.TryGetValue(key, out info) && info.Crop5A_ID1 != null)
            {
                // The enum is written by its name, "All" or "microSDOnly", not by its number.
                root.Add(new XElement("Camera", new XAttribute("Key", key),
                    new XAttribute("BaseWidth", info.Crop5A_ID1.BaseWidth), new XAttribute("BaseHeight", info.Crop5A_ID1.BaseHeight),
                    new XAttribute("Target", target)));
            }
            // The whole document is written back, replacing the file.
            root.Save(path);
        }
    }

    /// <summary>
    /// クロッピングの共通設定（SpecifiedDirPath の CroppingCommon.xml）。
    /// &lt;CroppingCommon SuportResolutionWidth SuportResolutionHeight/&gt;
    /// </summary>
    public class ClsCroppingCommonSettings
    {
        /// <summary>設定ファイルのフォルダ（null は実行フォルダ）</summary>
        public string SpecifiedDirPath { get; set; }

        /// <summary>共通設定（未読込は 0：制限なし）</summary>
        public ClsCroppingCommonInfo Info { get; private set; } = new ClsCroppingCommonInfo();

        /// <summary>
        /// ファイルから読む（ファイルが無ければ制限なし）
        /// </summary>
        public void Load()
        {
            string path = ClsCroppingFunc.SettingPath(SpecifiedDirPath, "CroppingCommon.xml");
            // A missing file is treated as an element with no attributes, so both limits become 0,
            // which means no limit.
            XElement root = File.Exists(path) ? XElement.Load(path) : new XElement("CroppingCommon");
            // A new object replaces Info, so anyone still holding the old Info keeps the old
            // values; the int? casts give null for missing attributes, and ?? turns that into 0.
            Info = new ClsCroppingCommonInfo
            {
                SuportResolutionWidth = (int?)root.Attribute("SuportResolutionWidth") ?? 0,
                SuportResolutionHeight = (int?)root.Attribute("SuportResolutionHeight") ?? 0,
            };
        }
    }

    /// <summary>
    /// 簡易操作画面のモニタ操作設定（SpecifiedDirPath の MonitorControl.xml）。
    /// &lt;MonitorControl MonitorFitMode="1"/&gt;
    /// </summary>
    public class ClsMonitorControlSettings
    {
        /// <summary>設定ファイルのフォルダ（null は実行フォルダ）</summary>
        public string SpecifiedDirPath { get; set; }

        /// <summary>読込済み</summary>
        public bool IsLoaded { get; set; }

        /// <summary>設定値（地図にも渡す）</summary>
        public ClsMonitorControlCustomInfo CustomInfo { get; } = new ClsMonitorControlCustomInfo();

        /// <summary>
        /// ファイルから読む（ファイルが無ければ既定値のまま）
        /// </summary>
        public void Load()
        {
            string path = ClsCroppingFunc.SettingPath(SpecifiedDirPath, "MonitorControl.xml");
            if (File.Exists(path))
            {
                // Only the exact text "1" counts as true; "0", "true" or a missing attribute set
                // false. When the file is missing, the value is left as it was.
                CustomInfo.MonitorFitMode = (string)XElement.Load(path).Attribute("MonitorFitMode") == "1";
            }
            // IsLoaded is set even when there was no file, so it means that loading was tried, not
            // that a file was found.
            IsLoaded = true;
        }
    }

    /// <summary>
    /// モニタ操作の設定値
    /// </summary>
    public class ClsMonitorControlCustomInfo
    {
        /// <summary>画像を枠いっぱいに合わせる（false は縦横比を保つ）</summary>
        public bool MonitorFitMode { get; set; }
    }

    /// <summary>
    /// クロッピングの判定
    /// </summary>
    public static class ClsCroppingFunc
    {
        /// <summary>
        /// 切出しの基準解像度が対応範囲内か（対応解像度 0 の辺は制限なし）
        /// </summary>
        /// <param name="baseWidth">基準の幅</param>
        /// <param name="baseHeight">基準の高さ</param>
        /// <param name="supportWidth">対応する幅</param>
        /// <param name="supportHeight">対応する高さ</param>
        public static bool IsSupportCroppingResolution(int baseWidth, int baseHeight, int supportWidth, int supportHeight)
        {
            // Example: a 1920×1080 base with support 1280×0 fails on width; with support 0×0 it
            // passes; a base width or height of 0 always fails.
            return baseWidth > 0 && baseHeight > 0
                && (supportWidth <= 0 || baseWidth <= supportWidth)
                && (supportHeight <= 0 || baseHeight <= supportHeight);
        }

        /// <summary>
        /// 設定ファイルのパス（フォルダ未指定は実行フォルダ）
        /// </summary>
        internal static string SettingPath(string dir, string fileName)
        {
            // Only null falls back to the base folder; an empty string makes Path.Combine return
            // just the file name, which is then resolved against the current directory.
            return Path.Combine(dir ?? AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }
}
