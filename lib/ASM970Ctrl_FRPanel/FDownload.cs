/*
 * FDownload holds the recorder connection settings and the save target for one camera's download.
 * Its period is a queue of start and end strings kept in two parallel lists, and the first pair is
 * the slot currently downloading. A caller adds start and end strings in matching pairs, reads the
 * current slot from StartDateTime and EndDateTime, and calls DeleteOne to move to the next slot
 * until StartTimeListNum reaches 0. DownloadDefine.CheckDriveSpace sorts the free space on the
 * target drive into enough, low or too little.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ASM970.control.GUI.FRPanel
{
    /// <summary>
    /// 火災アラーム映像のダウンロード1件（カメラ1台分）。期間は区切った時間帯の列として持ち、
    /// 先頭の時間帯がダウンロード中のもの
    /// </summary>
    public class FDownload
    {
        #region メンバ
        /// <summary>時間帯の開始（"yyyy/MM/dd HH:mm:ss"）</summary>
        private readonly List<string> m_startList = new List<string>();

        /// <summary>時間帯の終了（"yyyy/MM/dd HH:mm:ss"）</summary>
        private readonly List<string> m_endList = new List<string>();
        #endregion

        #region プロパティ
        /// <summary>ユニットID</summary>
        public int UnitID { get; set; }
        /// <summary>カメラID</summary>
        public int CameraID { get; set; }
        /// <summary>ファイル名に使うカメラID</summary>
        public string DLCamID { get; set; }
        /// <summary>録画装置のチャネル</summary>
        public int CameraChnl { get; set; }
        /// <summary>録画装置のアドレス（設定値）</summary>
        public string IPAddress { get; set; }
        /// <summary>接続するアドレス（名前解決・冗長化の後）</summary>
        public string IPA { get; set; }
        /// <summary>録画装置のポート</summary>
        public int HttpPort { get; set; }
        /// <summary>録画装置のユーザ名</summary>
        public string UserName { get; set; }
        /// <summary>録画装置のパスワード</summary>
        public string Password { get; set; }
        /// <summary>録画装置の種別</summary>
        public int DeviceType { get; set; }
        /// <summary>データ種別（0:映像 1:映像＋音声）</summary>
        public int DataType { get; set; }
        /// <summary>イベント種別</summary>
        public int EventType { get; set; }
        /// <summary>同期状態</summary>
        public int SynchroStatus { get; set; }
        /// <summary>音声付きでダウンロードできるか（0:映像のみ）</summary>
        public int IsDownloadVideoAudio { get; set; }
        /// <summary>開始日時</summary>
        public DateTime StartTime { get; set; }
        /// <summary>終了日時</summary>
        public DateTime EndTime { get; set; }
        /// <summary>保存先フォルダ（"\" で終わる）</summary>
        public string SavePath { get; set; }
        /// <summary>ダウンロード中のファイル名（拡張子なし）</summary>
        public string downloadingFileName { get; set; }
        /// <summary>時間帯ごとの結果</summary>
        public int[] downloadResultList { get; set; }
        /// <summary>終わった時間帯の数</summary>
        public int downloadCount { get; set; }

        /// <summary>残りの時間帯の数</summary>
        public int StartTimeListNum
        {
            // This count falls by one with each DeleteOne, so 0 means every slot has been taken
            // off the queue.
            get { return m_startList.Count; }
        }

        /// <summary>ダウンロード中の時間帯の開始（無ければ null）</summary>
        public string StartDateTime
        {
            // Index 0 is the slot in progress; once the queue is empty this returns null instead
            // of throwing.
            get { return m_startList.Count > 0 ? m_startList[0] : null; }
        }

        /// <summary>ダウンロード中の時間帯の終了（無ければ null）</summary>
        public string EndDateTime
        {
            get { return m_endList.Count > 0 ? m_endList[0] : null; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 時間帯の開始を加える
        /// </summary>
        public void setStartDateTime(string time)
        {
            m_startList.Add(time);
        }

        /// <summary>
        /// 時間帯の終了を加える
        /// </summary>
        public void setEndDateTime(string time)
        {
            m_endList.Add(time);
        }

        /// <summary>
        /// ダウンロード中の時間帯を除く
        /// </summary>
        public void DeleteOne()
        {
            // Start and end are removed together, so the two lists stay paired as long as
            // setStartDateTime and setEndDateTime are called in pairs; an empty queue is left
            // unchanged.
            if (m_startList.Count > 0)
            {
                m_startList.RemoveAt(0);
                m_endList.RemoveAt(0);
            }
        }

        /// <summary>
        /// 残りの時間帯を全て除く
        /// </summary>
        public void ClearTime()
        {
            m_startList.Clear();
            m_endList.Clear();
        }
        #endregion
    }

    /// <summary>
    /// ダウンロードの共通処理
    /// </summary>
    public static class DownloadDefine
    {
        /// <summary>これ未満の空きは知らせる（バイト）</summary>
        private const long LOW_SPACE = 1024L * 1024 * 1024;

        /// <summary>これ未満の空きでは中止する（バイト）</summary>
        private const long MIN_SPACE = 100L * 1024 * 1024;

        /// <summary>
        /// 保存先ドライブの空き容量を調べる
        /// </summary>
        /// <param name="drive">ドライブ名（"C" など）</param>
        /// <returns>0:十分 1:少ない（続ける） 2:足りない（中止）</returns>
        public static int CheckDriveSpace(string drive)
        {
            // DriveInfo takes a drive letter such as "C", and AvailableFreeSpace is the space
            // usable by the current user.
            long free = new DriveInfo(drive).AvailableFreeSpace;
            // Thresholds are 100 MiB (104857600 bytes) and 1 GiB (1073741824 bytes): 50 MB free
            // gives 2, 500 MB gives 1, and 5 GB gives 0.
            if (free < MIN_SPACE)
            {
                return 2;
            }
            return (free < LOW_SPACE) ? 1 : 0;
        }
    }
}
