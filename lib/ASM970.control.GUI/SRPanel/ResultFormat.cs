/*
 * Keeps the display pattern for dates and times in the search panel and result list, rebuilds it
 * whenever the date format, time format or culture changes, and uses it to show and read times.
 * Search results arrive as comma-separated lines with times in RESULT_TIME. Split turns them into
 * fields, and Cells swaps the time fields for the display form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ASM970.control.GUI.RPanel;

namespace ASM970.control.GUI.SRPanel
{
    /// <summary>
    /// 検索パネル・結果一覧の日時表示（言語と日付・時刻フォーマット）と、検索結果の行の分解
    /// </summary>
    public class ResultFormat
    {
        #region 定数
        /// <summary>検索結果の日時の書式</summary>
        public const string RESULT_TIME = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region メンバ
        /// <summary>
        /// Both default to 0, so a new instance shows the first date format with a 24-hour clock
        /// until the setters are used.
        /// </summary>
        private int m_DayFormat;
        private int m_TimeFormat;
        #endregion

        #region プロパティ
        /// <summary>表示の言語（月名・午前午後）</summary>
        public CultureInfo Culture { get; private set; } = CultureInfo.CurrentCulture;

        /// <summary>表示書式（日付 + " " + 時刻）</summary>
        public string Pattern { get; private set; }

        /// <summary>日付フォーマット（0:dd/MM/yy 1:dd/MMM/yy 2:MM/dd/yy 3:MMM/dd/yy 4:yy/MM/dd）</summary>
        public int DayFormat
        {
            // Write-only; each assignment rebuilds Pattern at once, so Show and TryRead use the
            // new format right away.
            set { m_DayFormat = value; MakePattern(); }
        }

        /// <summary>時刻フォーマット（0:24時間 1:12時間）</summary>
        public int TimeFormat
        {
            set { m_TimeFormat = value; MakePattern(); }
        }
        #endregion

        /// <summary>
        /// コンストラクタ（レジストリ既定の dd/MM/yy HH:mm:ss）
        /// </summary>
        public ResultFormat()
        {
            MakePattern();
        }

        #region メソッド
        /// <summary>
        /// 言語を設定する（0:英語 1:中国語 3:英語(GB)、他は英語）
        /// </summary>
        /// <param name="langType">言語</param>
        public void SetCulture(int langType)
        {
            // Any other value, including 0 and 2, gives English; the pattern is rebuilt because
            // its date part depends on the culture.
            Culture = CultureInfo.CreateSpecificCulture(langType == 1 ? "zh-cn" : langType == 3 ? "en-GB" : "en");
            MakePattern();
        }

        /// <summary>
        /// 日時を表示書式で文字列にする
        /// </summary>
        public string Show(DateTime time)
        {
            return time.ToString(Pattern, Culture);
        }

        /// <summary>
        /// 表示書式の文字列を日時にする
        /// </summary>
        /// <returns>読めた場合 true</returns>
        public bool TryRead(string text, out DateTime time)
        {
            // Null is read as empty and outer spaces are removed; the text must match Pattern
            // exactly in Culture, so input written in another format or language fails.
            return DateTime.TryParseExact((text ?? string.Empty).Trim(), Pattern, Culture, DateTimeStyles.None, out time);
        }

        /// <summary>
        /// 検索結果の行の日時欄（RESULT_TIME）を表示書式に直す。読めない欄はそのまま
        /// </summary>
        /// <param name="fields">行の欄</param>
        /// <param name="timeFields">日時の欄の番号</param>
        /// <returns>表示する欄</returns>
        public string[] Cells(string[] fields, params int[] timeFields)
        {
            // The copy leaves the caller's array untouched while time cells are replaced.
            string[] cells = (string[])fields.Clone();
            DateTime time;
            foreach (int i in timeFields)
            {
                // A field not in RESULT_TIME stays as it was; an index outside the array throws.
                if (DateTime.TryParseExact(fields[i], RESULT_TIME, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    cells[i] = Show(time);
                }
            }
            return cells;
        }

        /// <summary>
        /// 検索結果（1件1行のカンマ区切り）を行ごとの欄に分ける。空行と欄の足りない行は飛ばし、
        /// 欄が多い場合は余りを最後の欄に残す（名前のカンマ）
        /// </summary>
        /// <param name="result">検索結果</param>
        /// <param name="fieldCount">欄の数</param>
        /// <returns>行ごとの欄</returns>
        public static List<string[]> Split(string result, int fieldCount)
        {
            // Lines split on CR and LF with empty pieces removed, so blank lines vanish; the count
            // limit keeps extra commas in the last field, e.g. "a,b,c,d" with 3 gives "a", "b",
            // "c,d", while "a,b" gives 2 fields and is dropped.
            return (result ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ',' }, fieldCount))
                .Where(fields => fields.Length == fieldCount)
                .ToList();
        }

        /// <summary>
        /// 日付・時刻フォーマットと言語から表示書式を作る（画面本体の日時書式と同じ規則）
        /// </summary>
        private void MakePattern()
        {
            // 書式の "/" と ":" は表示の言語の区切り文字になる
            Pattern = DayTimeFormat.DatePattern(m_DayFormat, Culture) + " " + DayTimeFormat.TimePattern(m_TimeFormat);
        }
        #endregion
    }
}
