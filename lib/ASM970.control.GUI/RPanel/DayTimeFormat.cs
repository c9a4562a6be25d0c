/*
 * Turns the numeric day and time format settings into .NET custom format strings, then formats and
 * parses dates with them. Format and TryParse build the same cloned culture settings with "/" and
 * ":" forced as separators. Text written by Format can therefore be read back by TryParse with the
 * same pattern under the same culture, while month names and AM/PM still follow the current
 * culture.
 */
using System;
using System.Globalization;
using System.Threading;

namespace ASM970.control.GUI.RPanel
{
    /// <summary>
    /// 画面の日時の表示形式（システム設定の Day Format / Time Format）。
    /// 形式は '/' と ':' で書き、表示もそのまま '/' と ':' を使う（月名・午前午後は現在のカルチャ）。
    /// メイン画面はこの表示を同じ形式の区切りを現在のカルチャの区切りに替えて読み戻す
    /// </summary>
    public static class DayTimeFormat
    {
        /// <summary>
        /// 日付の形式（0:dd/MM/yy 1:dd/MMM/yy 2:MM/dd/yy 3:MMM/dd/yy 4:yy/MM/dd。中国語のカルチャでは月名を数字にする）
        /// </summary>
        /// <param name="dayType">Day Format</param>
        /// <param name="language">月名のカルチャ（省略時は現在のカルチャ）</param>
        public static string DatePattern(int dayType, CultureInfo language = null)
        {
            string culture = (language ?? Thread.CurrentThread.CurrentCulture).ToString();
            // Months become numbers only for the four Chinese cultures matched by exact name. For
            // them "dd/MMM/yy" becomes "dd/MM/yy"; every other culture keeps the month name.
            bool numericMonth = culture == "zh-CN" || culture == "zh-SG" || culture == "zh-MO" || culture == "zh-TW";
            switch (dayType)
            {
                case 1:
                    return numericMonth ? "dd/MM/yy" : "dd/MMM/yy";
                case 2:
                    return "MM/dd/yy";
                case 3:
                    return numericMonth ? "MM/dd/yy" : "MMM/dd/yy";
                case 4:
                    return "yy/MM/dd";
                default:
                    // Type 0 and any value outside 1 to 4 fall back to day-first numeric dates.
                    return "dd/MM/yy";
            }
        }

        /// <summary>
        /// 時刻の形式（0:24時間 1:12時間）
        /// </summary>
        /// <param name="timeType">Time Format</param>
        public static string TimePattern(int timeType)
        {
            // Only 1 gives the 12-hour form with the AM/PM designator; every other value gives 24
            // hours.
            return (timeType == 1) ? "hh:mm:ss tt" : "HH:mm:ss";
        }

        /// <summary>
        /// 日時を形式で文字にする（'/' と ':' はそのまま）
        /// </summary>
        public static string Format(DateTime time, string pattern)
        {
            // In a custom pattern, "/" and ":" stand for the culture's separators, so a culture
            // that uses "." for dates would change the output. The clone lets both be forced
            // without touching the shared culture object.
            DateTimeFormatInfo info = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
            info.DateSeparator = "/";
            info.TimeSeparator = ":";
            return time.ToString(pattern, info);
        }

        /// <summary>
        /// Format で書いた日時を読み戻す（読めなければ false）
        /// </summary>
        public static bool TryParse(string text, string pattern, out DateTime time)
        {
            DateTimeFormatInfo info = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
            info.DateSeparator = "/";
            info.TimeSeparator = ":";
            // Parsing is exact: the text must match the whole pattern, and a MMM month must be a
            // month name of the current culture.
            return DateTime.TryParseExact(text, pattern, info, DateTimeStyles.None, out time);
        }
    }
}
