// Stand-in: Windows disc burning (the IMAPI2 COM classes behind ASM970.Lib.libimapi2), with no
// drive. The callers free every object they make with Marshal.ReleaseComObject, which only takes
// COM objects, so no stand-in object can be handed out: making any of the IMAPI2 classes fails with
// the COM error for an unregistered class, as on a machine without IMAPI2. The fire-alarm download
// catches it and reports that no writable CD/DVD drive is present.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ASM970.Lib.libimapi2
{
    #region 列挙・デリゲート
    /// <summary>
    /// 書き込み後の検証レベル
    /// </summary>
    public enum IMAPI_BURN_VERIFICATION_LEVEL
    {
    }

    /// <summary>
    /// 書き込み中の動作
    /// </summary>
    public enum IMAPI_FORMAT2_DATA_WRITE_ACTION
    {
        /// <summary>メディア確認</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA = 0,
        /// <summary>メディアのフォーマット</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA = 1,
        /// <summary>ドライブの初期化</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE = 2,
        /// <summary>レーザー出力の調整</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER = 3,
        /// <summary>データ書き込み</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA = 4,
        /// <summary>仕上げ</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION = 5,
        /// <summary>完了</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED = 6,
        /// <summary>検証</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING = 7,
    }

    /// <summary>
    /// 作るファイルシステム
    /// </summary>
    [Flags]
    public enum FsiFileSystems
    {
        /// <summary>ISO9660</summary>
        FsiFileSystemISO9660 = 1,
        /// <summary>Joliet</summary>
        FsiFileSystemJoliet = 2,
    }

    /// <summary>
    /// 書き込みの進捗通知
    /// </summary>
    /// <param name="sender">書き込み（IDiscFormat2Data）</param>
    /// <param name="progress">進捗（IDiscFormat2DataEventArgs）</param>
    public delegate void DiscFormat2Data_EventHandler(object sender, object progress);
    #endregion

    #region インターフェース
    /// <summary>ドライブ</summary>
    public interface IDiscRecorder2
    {
    }

    /// <summary>ファイルシステムイメージのフォルダ</summary>
    public interface IFsiDirectoryItem
    {
        /// <summary>ファイルを加える</summary>
        void AddFile(string path, IStream fileData);

        /// <summary>フォルダを中身ごと加える</summary>
        void AddTree(string sourceDirectory, bool includeBaseDirectory);
    }

    /// <summary>
    /// データ書き込み
    /// </summary>
    public interface IDiscFormat2Data
    {
        /// <summary>書き込みを中止する</summary>
        void CancelWrite();
    }

    /// <summary>
    /// 書き込み後の検証の設定
    /// </summary>
    public interface IBurnVerification
    {
        /// <summary>検証レベル</summary>
        IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { get; set; }
    }

    /// <summary>
    /// 書き込みの進捗
    /// </summary>
    public interface IDiscFormat2DataEventArgs
    {
        /// <summary>経過時間（秒）</summary>
        int ElapsedTime { get; }
        /// <summary>残り時間（秒）</summary>
        int RemainingTime { get; }
        /// <summary>全体時間（秒）</summary>
        int TotalTime { get; }
        /// <summary>動作</summary>
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
        /// <summary>開始セクタ</summary>
        int StartLba { get; }
        /// <summary>セクタ数</summary>
        int SectorCount { get; }
        /// <summary>最後に読んだセクタ</summary>
        int LastReadLba { get; }
        /// <summary>最後に書いたセクタ</summary>
        int LastWrittenLba { get; }
        /// <summary>バッファ全体</summary>
        int TotalSystemBuffer { get; }
        /// <summary>使用中バッファ</summary>
        int UsedSystemBuffer { get; }
        /// <summary>空きバッファ</summary>
        int FreeSystemBuffer { get; }
    }

    /// <summary>
    /// 作ったファイルシステムイメージ
    /// </summary>
    public interface IFileSystemImageResult
    {
        /// <summary>イメージのストリーム</summary>
        IStream ImageStream { get; }
    }
    #endregion

    #region クラス（どれも作れない）
    /// <summary>
    /// ドライブの一覧（ドライブの一意IDを列挙する）
    /// </summary>
    public class MsftDiscMaster2 : IEnumerable
    {
        /// <summary>作れない（IMAPI2 が無い）</summary>
        protected MsftDiscMaster2() { throw Imapi2.NotPresent(); }
        /// <summary>IMAPI2 が使える環境か</summary>
        public bool IsSupportedEnvironment => throw Imapi2.NotPresent();
        /// <summary>ドライブの一意IDを列挙する</summary>
        public IEnumerator GetEnumerator() => throw Imapi2.NotPresent();
    }

    /// <summary>ドライブの一覧を作る</summary>
    public class MsftDiscMaster2Class : MsftDiscMaster2
    {
    }

    /// <summary>
    /// ドライブ
    /// </summary>
    public class MsftDiscRecorder2 : IDiscRecorder2
    {
        /// <summary>作れない（IMAPI2 が無い）</summary>
        protected MsftDiscRecorder2() { throw Imapi2.NotPresent(); }
        /// <summary>ドライブの一意ID</summary>
        public string ActiveDiscRecorder => throw Imapi2.NotPresent();
        /// <summary>一意IDのドライブにつなぐ</summary>
        public void InitializeDiscRecorder(string recorderUniqueId) => throw Imapi2.NotPresent();
        /// <summary>メディアを出す</summary>
        public void EjectMedia() => throw Imapi2.NotPresent();
    }

    /// <summary>ドライブを作る</summary>
    public class MsftDiscRecorder2Class : MsftDiscRecorder2
    {
    }

    /// <summary>
    /// データ書き込み
    /// </summary>
    public class MsftDiscFormat2Data : IDiscFormat2Data, IBurnVerification
    {
        /// <summary>作れない（IMAPI2 が無い）</summary>
        protected MsftDiscFormat2Data() { throw Imapi2.NotPresent(); }
        /// <summary>書き込むドライブ</summary>
        public IDiscRecorder2 Recorder { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>書き込む側の名前</summary>
        public string ClientName { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>書き込み後にメディアを閉じるか</summary>
        public bool ForceMediaToBeClosed { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>検証レベル</summary>
        public IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>メディアが空らしいか</summary>
        public bool MediaHeuristicallyBlank => throw Imapi2.NotPresent();
        /// <summary>メディアのマルチセッション情報</summary>
        public object[] MultisessionInterfaces => throw Imapi2.NotPresent();
        /// <summary>進捗通知</summary>
        public event DiscFormat2Data_EventHandler Update { add => throw Imapi2.NotPresent(); remove => throw Imapi2.NotPresent(); }
        /// <summary>ドライブのメディアに書き込めるか</summary>
        public bool IsCurrentMediaSupported(IDiscRecorder2 recorder) => throw Imapi2.NotPresent();
        /// <summary>イメージを書き込む</summary>
        public void Write(IStream data) => throw Imapi2.NotPresent();
        /// <summary>書き込みを中止する</summary>
        public void CancelWrite() => throw Imapi2.NotPresent();
    }

    /// <summary>データ書き込みを作る</summary>
    public class MsftDiscFormat2DataClass : MsftDiscFormat2Data
    {
    }

    /// <summary>
    /// ファイルシステムイメージ
    /// </summary>
    public class MsftFileSystemImage
    {
        /// <summary>作れない（IMAPI2 が無い）</summary>
        protected MsftFileSystemImage() { throw Imapi2.NotPresent(); }
        /// <summary>作るファイルシステム</summary>
        public FsiFileSystems FileSystemsToCreate { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>ボリューム名</summary>
        public string VolumeName { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>メディアのマルチセッション情報</summary>
        public object[] MultisessionInterfaces { get => throw Imapi2.NotPresent(); set => throw Imapi2.NotPresent(); }
        /// <summary>フォルダ数（ルートを含む）</summary>
        public int DirectoryCount => throw Imapi2.NotPresent();
        /// <summary>ファイル数</summary>
        public int FileCount => throw Imapi2.NotPresent();
        /// <summary>ルートフォルダ</summary>
        public IFsiDirectoryItem Root => throw Imapi2.NotPresent();
        /// <summary>ドライブのメディアに合う既定値にする</summary>
        public void ChooseImageDefaults(IDiscRecorder2 recorder) => throw Imapi2.NotPresent();
        /// <summary>メディアにあるファイルシステムを読み込む</summary>
        public void ImportFileSystem() => throw Imapi2.NotPresent();
        /// <summary>イメージを作る</summary>
        public IFileSystemImageResult CreateResultImage() => throw Imapi2.NotPresent();
    }

    /// <summary>ファイルシステムイメージを作る</summary>
    public class MsftFileSystemImageClass : MsftFileSystemImage
    {
    }

    /// <summary>
    /// IMAPI2 が無いことを表すエラー
    /// </summary>
    internal static class Imapi2
    {
        /// <summary>クラス未登録（REGDB_E_CLASSNOTREG）</summary>
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        /// <summary>
        /// IMAPI2 が無いときの COMException
        /// </summary>
        /// <returns>例外</returns>
        internal static COMException NotPresent()
        {
            return new COMException("IMAPI2 is not present: no CD/DVD drive.", REGDB_E_CLASSNOTREG);
        }
    }
    #endregion
}
