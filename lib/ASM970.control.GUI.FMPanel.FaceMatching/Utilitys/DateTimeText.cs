using System;
using System.Globalization;
using System.Linq;

namespace ASM970.control.GUI.FMPanel.FaceMatching.Utilitys
{
    /// <summary>
    /// 日時の表示（言語と、レジストリ System の Day Format / Time Format に合わせる）
    /// </summary>
    internal class DateTimeText
    {
        /// <summary>月を数字で書く中国語の文化</summary>
        private static readonly string[] NumericMonthCultures = { "zh-CN", "zh-SG", "zh-MO", "zh-TW" };

        /// <summary>年月日の表示タイプ（SetCulture で書式を作り直すため保持）</summary>
        private int m_DayType;

        /// <summary>時刻の表示タイプ</summary>
        private int m_TimeType;

        /// <summary>表示の文化</summary>
        internal CultureInfo Culture { get; private set; } = CultureInfo.CurrentCulture;

        /// <summary>日時の書式</summary>
        internal string Pattern { get; private set; } = "dd/MM/yy HH:mm:ss";

        /// <summary>
        /// 言語を設定する（0:英語 1:中国語 3:英語(GB)、その他は英語）
        /// </summary>
        internal void SetCulture(int langType)
        {
            Culture = CultureInfo.CreateSpecificCulture(langType == 1 ? "zh-CN" : langType == 3 ? "en-GB" : "en");
            SetDayFormat(m_DayType, m_TimeType);
        }

        /// <summary>
        /// 書式を設定する
        /// </summary>
        /// <param name="dayType">0:dd/MM/yy 1:dd/MMM/yy 2:MM/dd/yy 3:MMM/dd/yy 4:yy/MM/dd（中国語では月は数字）</param>
        /// <param name="timeType">0:24時間 1:12時間(AM/PM)</param>
        internal void SetDayFormat(int dayType, int timeType)
        {
            m_DayType = dayType;
            m_TimeType = timeType;
            bool numericMonth = NumericMonthCultures.Contains(Culture.Name);
            string day;
            switch (dayType)
            {
                case 0:
                    day = "dd/MM/yy";
                    break;
                case 1:
                    day = numericMonth ? "dd/MM/yy" : "dd/MMM/yy";
                    break;
                case 2:
                    day = "MM/dd/yy";
                    break;
                case 3:
                    day = numericMonth ? "MM/dd/yy" : "MMM/dd/yy";
                    break;
                default:
                    day = "yy/MM/dd";
                    break;
            }
            Pattern = day + " " + (timeType == 1 ? "hh:mm:ss tt" : "HH:mm:ss");
        }

        /// <summary>
        /// 日時を表示用の文字列にする
        /// </summary>
        internal string Format(DateTime time)
        {
            return time.ToString(Pattern, Culture);
        }
    }
}
