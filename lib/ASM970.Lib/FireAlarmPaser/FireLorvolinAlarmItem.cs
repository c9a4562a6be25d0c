/*
 * Holds one fire-receiver alarm and converts it to and from the fixed 14-byte record described on
 * the class. Parse checks the length and the BCD timestamp and builds an item that holds both the
 * raw BCD bytes and the decoded TimeStamp. ToRecord writes the raw bytes back, so a parsed item
 * reproduces its record, while TimeStamp, the receiver address and the destination fields are not
 * part of the record.
 */
using System;

namespace ASM970.Lib.FireAlarmPaser
{
    /// <summary>
    /// 火災受信機のアラーム1件。制御PC（mpuMainIPA/mpuBackIPA の mpuPort）へ送る電文は固定14バイト：
    /// [0]区分 [1]メッセージID [2..7]日時BCD(年下2桁,月,日,時,分,秒) [8..9]火災受信機ID [10..11]区域 [12..13]番地
    /// （数値はビッグエンディアン）
    /// </summary>
    public class FireLorvolinAlarmItem
    {
        #region 定数
        /// <summary>電文長</summary>
        public const int RECORD_LENGTH = 14;
        #endregion

        #region プロパティ
        /// <summary>発生日時</summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>年（BCD下2桁）</summary>
        public byte b_year { get; set; }

        /// <summary>月（BCD）</summary>
        public byte b_month { get; set; }

        /// <summary>日（BCD）</summary>
        public byte b_day { get; set; }

        /// <summary>時（BCD）</summary>
        public byte b_hour { get; set; }

        /// <summary>分（BCD）</summary>
        public byte b_min { get; set; }

        /// <summary>秒（BCD）</summary>
        public byte b_sec { get; set; }

        /// <summary>火災受信機ID</summary>
        public int FireUnitID { get; set; }

        /// <summary>火災受信機のIPアドレス</summary>
        public string FireUnitIPAddr { get; set; }

        /// <summary>区域</summary>
        public int Zone { get; set; }

        /// <summary>番地</summary>
        public int Addr { get; set; }

        /// <summary>区分（254:火災）</summary>
        public byte bCategory { get; set; }

        /// <summary>メッセージID</summary>
        public byte bMesID { get; set; }

        /// <summary>送信先ポート</summary>
        public int mpuPort { get; set; }

        /// <summary>送信先（主系）</summary>
        public string mpuMainIPA { get; set; }

        /// <summary>送信先（予備系）</summary>
        public string mpuBackIPA { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 送信電文を作る
        /// </summary>
        public byte[] ToRecord()
        {
            // Only the low 16 bits of FireUnitID, Zone and Addr are written, high byte first, so
            // Zone 300 gives 0x01, 0x2C; the time comes from the b_ bytes, so those must be set,
            // not just TimeStamp.
            return new byte[]
            {
                bCategory, bMesID, b_year, b_month, b_day, b_hour, b_min, b_sec,
                (byte)(FireUnitID >> 8), (byte)FireUnitID, (byte)(Zone >> 8), (byte)Zone, (byte)(Addr >> 8), (byte)Addr,
            };
        }

        /// <summary>
        /// 受信電文を読む
        /// </summary>
        /// <param name="record">電文</param>
        /// <returns>アラーム（長さ違い・BCDでない日時・あり得ない日時の時はnull）</returns>
        public static FireLorvolinAlarmItem Parse(byte[] record)
        {
            if (record == null || record.Length != RECORD_LENGTH)
            {
                return null;
            }
            int[] t = new int[6];
            for (int i = 0; i < 6; i++)
            {
                // Each byte holds two decimal digits, so 0x25 decodes to 25, while 0x3A fails
                // because its low nibble is above 9.
                int hi = record[2 + i] >> 4, lo = record[2 + i] & 0x0F;
                if (hi > 9 || lo > 9)
                {
                    return null;
                }
                t[i] = hi * 10 + lo;
            }
            DateTime time;
            try
            {
                // The year is taken as 2000 plus the two digits; a month of 13 or a day such as
                // February 30 makes the constructor throw, and the method returns null instead.
                time = new DateTime(2000 + t[0], t[1], t[2], t[3], t[4], t[5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            return new FireLorvolinAlarmItem
            {
                bCategory = record[0], bMesID = record[1], TimeStamp = time,
                b_year = record[2], b_month = record[3], b_day = record[4], b_hour = record[5], b_min = record[6], b_sec = record[7],
                FireUnitID = (record[8] << 8) | record[9], Zone = (record[10] << 8) | record[11], Addr = (record[12] << 8) | record[13],
            };
        }
        #endregion
    }
}
