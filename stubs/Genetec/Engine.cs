// Stand-in: the face-recognition server SDK's connection (Genetec SDK). There is no face-recognition
// server here and the stand-in recognises no faces: it logs on to whatever address the program's
// settings give it, no face-matching alarm ever arrives, alarm queries, face searches and KnowWho
// searches find nothing, and an enrolled face is accepted.

using System;
using System.Collections.Generic;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;

namespace ASM970.control.GUI.FMPanel.Genetec.Sdk
{
    /// <summary>
    /// 顔認識サーバへの接続
    /// </summary>
    public class Engine
    {
        #region フィールド
        /// <summary>ログオン中のサーバ（未ログオンは null）</summary>
        private string m_Server;
        #endregion

        #region イベント
        /// <summary>顔照合アラームを受けた（サーバのスレッドで通知）。ここには顔を見るカメラが無いので来ない</summary>
        public event EventHandler<FaceAlarm> AlarmReceived
        {
            add { }
            remove { }
        }
        #endregion

        #region 接続
        /// <summary>
        /// サーバにログオンする
        /// </summary>
        /// <param name="server">サーバのアドレス</param>
        /// <returns>true:ログオンした（アドレスが空なら false）</returns>
        public bool LogOn(string server)
        {
            m_Server = string.IsNullOrEmpty(server) ? null : server;
            return m_Server != null;
        }

        /// <summary>
        /// ログオフする
        /// </summary>
        public void LogOff()
        {
            m_Server = null;
        }
        #endregion

        #region 照会・登録
        /// <summary>
        /// 期間内の顔照合アラームを得る
        /// </summary>
        public List<FaceAlarm> QueryAlarms(DateTime from, DateTime to)
        {
            CheckLogOn();
            return new List<FaceAlarm>();
        }

        /// <summary>
        /// 期間内にカメラが捉えた顔から、顔画像(JPEG)に似た顔を探す
        /// </summary>
        /// <param name="face">顔画像(JPEG)</param>
        /// <param name="from">開始日時</param>
        /// <param name="to">終了日時</param>
        /// <param name="similarity">類似度の下限</param>
        public List<FaceAlarm> SearchFaces(byte[] face, DateTime from, DateTime to, int similarity)
        {
            CheckLogOn();
            return new List<FaceAlarm>();
        }

        /// <summary>
        /// 登録済みの人物から、顔画像(JPEG)の人物を探す（KnowWho）
        /// </summary>
        public List<FaceAlarm> KnowWho(byte[] face)
        {
            CheckLogOn();
            return new List<FaceAlarm>();
        }

        /// <summary>
        /// 顔画像(JPEG)を人物として登録する
        /// </summary>
        public void EnrollFace(byte[] face, string name)
        {
            CheckLogOn();
        }

        /// <summary>
        /// ログオン中でなければ例外
        /// </summary>
        private void CheckLogOn()
        {
            if (m_Server == null)
            {
                throw new InvalidOperationException("Not logged on to the face-recognition server.");
            }
        }
        #endregion
    }

    /// <summary>
    /// 顔照合アラーム・検索で見つかった顔
    /// </summary>
    public class FaceAlarm
    {
        /// <summary>アラームID</summary>
        public long Id { get; set; }

        /// <summary>顔を捉えたカメラ</summary>
        public Camera Camera { get; set; }

        /// <summary>顔を捉えた日時</summary>
        public DateTime Time { get; set; }

        /// <summary>登録人物名</summary>
        public string Name { get; set; }

        /// <summary>類似度</summary>
        public int Similarity { get; set; }

        /// <summary>捉えた顔の画像URI</summary>
        public string matchingFaceUri { get; set; }

        /// <summary>登録顔の画像URI</summary>
        public string registeredFaceUri { get; set; }
    }
}
