// Stand-in: the face-recognition server SDK's connection (Genetec SDK). There is no face-recognition
// server here; the stand-in does the server's work plainly in the program, on faces the user gives it:
// - LogOn accepts whatever address the program's settings give it.
// - EnrollFace keeps the face for as long as the program runs; its JPEG is written to the folder
//   %TEMP%\ASM970FaceEnrolled (Path.GetTempPath()), and that file is the registered face's image.
// - Rule: two faces match only when their image bytes are identical, with the full similarity 250
//   (the top of the panel's similarity slider); no other faces match.
// - Caught faces: while logged on, an image file put into the folder %TEMP%\ASM970FaceAlarm is a face
//   that a camera caught (the number the file's name starts with is the camera list ID, 0 if none,
//   e.g. 1200045_gate.jpg), kept with its camera and time. Each enrolled face it matches raises
//   AlarmReceived and is kept for QueryAlarms. Copy a file from ASM970FaceEnrolled into
//   ASM970FaceAlarm to raise one.
// - KnowWho answers the enrolled faces that match the face asked about; SearchFaces answers the
//   caught faces within the period that match it.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;

namespace ASM970.control.GUI.FMPanel.Genetec.Sdk
{
    /// <summary>
    /// 顔認識サーバへの接続
    /// </summary>
    public class Engine
    {
        #region 定数
        /// <summary>顔照合アラームにする画像ファイルを置くフォルダ</summary>
        private static readonly string AlarmFolder = Path.Combine(Path.GetTempPath(), "ASM970FaceAlarm");

        /// <summary>登録した顔画像のフォルダ</summary>
        private static readonly string EnrolledFolder = Path.Combine(Path.GetTempPath(), "ASM970FaceEnrolled");

        /// <summary>画像が一致したときの類似度（満点）</summary>
        private const int FullScore = 250;
        #endregion

        #region フィールド
        /// <summary>サーバ側のデータ（登録人物・アラーム）の排他</summary>
        private static readonly object s_Lock = new object();

        /// <summary>登録人物とその顔画像(JPEG)（プログラムが動いている間保つ）</summary>
        private static readonly Dictionary<FaceAlarm, byte[]> s_Enrolled = new Dictionary<FaceAlarm, byte[]>();

        /// <summary>カメラが捉えた顔とその画像（アラームフォルダに置かれたファイル）</summary>
        private static readonly Dictionary<FaceAlarm, byte[]> s_Caught = new Dictionary<FaceAlarm, byte[]>();

        /// <summary>発生した顔照合アラーム</summary>
        private static readonly List<FaceAlarm> s_Alarms = new List<FaceAlarm>();

        /// <summary>最後に振ったID</summary>
        private static long s_LastId;

        /// <summary>ログオン中のサーバ（未ログオンは null）</summary>
        private string m_Server;

        /// <summary>アラームフォルダの監視（ログオン中のみ）</summary>
        private FileSystemWatcher m_Watcher;
        #endregion

        #region イベント
        /// <summary>顔照合アラームを受けた（監視のスレッドで通知）</summary>
        public event EventHandler<FaceAlarm> AlarmReceived;
        #endregion

        #region 接続
        /// <summary>
        /// サーバにログオンし、アラームフォルダの監視を始める
        /// </summary>
        /// <param name="server">サーバのアドレス</param>
        /// <returns>true:ログオンした（アドレスが空なら false）</returns>
        public bool LogOn(string server)
        {
            LogOff();
            if (string.IsNullOrEmpty(server))
            {
                return false;
            }
            Directory.CreateDirectory(AlarmFolder);
            m_Watcher = new FileSystemWatcher(AlarmFolder);
            m_Watcher.Created += new FileSystemEventHandler(m_Watcher_Created);
            m_Watcher.EnableRaisingEvents = true;
            m_Server = server;
            return true;
        }

        /// <summary>
        /// ログオフする
        /// </summary>
        public void LogOff()
        {
            m_Server = null;
            if (m_Watcher != null)
            {
                m_Watcher.Dispose();
                m_Watcher = null;
            }
        }
        #endregion

        #region 照会・登録
        /// <summary>
        /// 期間内の顔照合アラームを得る
        /// </summary>
        public List<FaceAlarm> QueryAlarms(DateTime from, DateTime to)
        {
            CheckLogOn();
            lock (s_Lock)
            {
                return s_Alarms.Where(a => a.Time >= from && a.Time < to).ToList();
            }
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
            lock (s_Lock)
            {
                return s_Caught.Where(p => p.Key.Time >= from && p.Key.Time <= to && p.Key.Similarity >= similarity && p.Value.SequenceEqual(face))
                               .Select(p => p.Key).ToList();
            }
        }

        /// <summary>
        /// 登録済みの人物から、顔画像(JPEG)の人物を探す（KnowWho）
        /// </summary>
        public List<FaceAlarm> KnowWho(byte[] face)
        {
            CheckLogOn();
            lock (s_Lock)
            {
                return s_Enrolled.Where(p => p.Value.SequenceEqual(face)).Select(p => p.Key).ToList();
            }
        }

        /// <summary>
        /// 顔画像(JPEG)を人物として登録する
        /// </summary>
        public void EnrollFace(byte[] face, string name)
        {
            CheckLogOn();
            lock (s_Lock)
            {
                long id = ++s_LastId;
                string path = Path.Combine(EnrolledFolder, id + ".jpg");
                Directory.CreateDirectory(EnrolledFolder);
                File.WriteAllBytes(path, face);
                string uri = new Uri(path).AbsoluteUri;
                s_Enrolled.Add(new FaceAlarm { Id = id, Time = DateTime.Now, Name = name, Similarity = FullScore, matchingFaceUri = uri, registeredFaceUri = uri }, face);
            }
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

        #region イベント処理
        /// <summary>
        /// アラームフォルダに画像ファイルが置かれた（監視のスレッド）：捉えた顔として保ち、登録人物と照合し、一致すればアラームにする
        /// </summary>
        private void m_Watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                // 書き終わるまで待つ：開けない間・空の間・前に読んだときより伸びている間は読み直す
                byte[] face = new byte[0];
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(100);
                    byte[] read;
                    try
                    {
                        read = File.ReadAllBytes(e.FullPath);
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    if (read.Length > 0 && read.Length == face.Length)
                    {
                        break;
                    }
                    face = read;
                }
                if (face.Length == 0)
                {
                    return;
                }
                uint camListId;
                uint.TryParse(new string(e.Name.TakeWhile(char.IsDigit).ToArray()), out camListId);
                FaceAlarm caught;
                lock (s_Lock)
                {
                    caught = new FaceAlarm
                    {
                        Id = ++s_LastId,
                        Camera = new Camera { CamListId = camListId },
                        Time = DateTime.Now,
                        Similarity = FullScore,
                        matchingFaceUri = new Uri(e.FullPath).AbsoluteUri,
                    };
                    s_Caught.Add(caught, face);
                }
                foreach (FaceAlarm person in KnowWho(face))
                {
                    FaceAlarm alarm;
                    lock (s_Lock)
                    {
                        alarm = new FaceAlarm
                        {
                            Id = ++s_LastId,
                            Camera = caught.Camera,
                            Time = caught.Time,
                            Name = person.Name,
                            Similarity = person.Similarity,
                            matchingFaceUri = caught.matchingFaceUri,
                            registeredFaceUri = person.registeredFaceUri,
                        };
                        s_Alarms.Add(alarm);
                    }
                    if (AlarmReceived != null)
                    {
                        AlarmReceived(this, alarm);
                    }
                }
            }
            catch (Exception)
            {
                // 読めないファイル・フォルダ、ログオフ後の通知はアラームにしない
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
