/*
 * Wraps files and folders that a disc-burning routine adds to the root of an IMAPI2 file-system
 * image, plus the progress record a burn thread passes to the screen. Each IMediaItem reports
 * success as a bool instead of throwing, so the caller can skip a missing or unreadable item and
 * carry on with the rest. FileItem opens the file as a COM IStream through shlwapi and adds it
 * under its bare file name. DirectoryItem hands the whole folder to AddTree. BurnData is a plain
 * bag of fields with no behaviour; its task and currentAction fields say which stage the numbers
 * belong to.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ASM970.Lib.libimapi2
{
    /// <summary>
    /// ディスクに載せるファイルまたはフォルダ
    /// </summary>
    public interface IMediaItem
    {
        /// <summary>パス</summary>
        string Path { get; }

        /// <summary>
        /// ファイルシステムイメージのフォルダに加える
        /// </summary>
        /// <param name="rootItem">加えるフォルダ</param>
        /// <returns>加えられた場合 true</returns>
        bool AddToFileSystem(IFsiDirectoryItem rootItem);
    }

    /// <summary>
    /// 書き込みの段階
    /// </summary>
    public enum BURN_MEDIA_TASK
    {
        /// <summary>メディアの準備</summary>
        BURN_MEDIA_TASK_FORMATTING,
        /// <summary>データ書き込み</summary>
        BURN_MEDIA_TASK_WRITING,
    }

    /// <summary>
    /// 書き込みの対象ドライブと進捗（書き込みスレッドが画面へ渡す）
    /// </summary>
    public class BurnData
    {
        /// <summary>ドライブの一意ID</summary>
        public string uniqueRecorderId;
        /// <summary>表示する状態（準備中）</summary>
        public string statusMessage;
        /// <summary>段階</summary>
        public BURN_MEDIA_TASK task;
        /// <summary>動作</summary>
        public IMAPI_FORMAT2_DATA_WRITE_ACTION currentAction;
        /// <summary>経過時間（秒）</summary>
        public int elapsedTime;
        /// <summary>残り時間（秒）</summary>
        public int remainingTime;
        /// <summary>全体時間（秒）</summary>
        public int totalTime;
        /// <summary>開始セクタ</summary>
        public long startLba;
        /// <summary>セクタ数</summary>
        public long sectorCount;
        /// <summary>最後に読んだセクタ</summary>
        public long lastReadLba;
        /// <summary>最後に書いたセクタ</summary>
        public long lastWrittenLba;
        /// <summary>バッファ全体</summary>
        public long totalSystemBuffer;
        /// <summary>使用中バッファ</summary>
        public long usedSystemBuffer;
        /// <summary>空きバッファ</summary>
        public long freeSystemBuffer;
    }

    /// <summary>
    /// ディスクに載せるファイル（ルートに置く）
    /// </summary>
    public class FileItem : IMediaItem
    {
        /// <summary>読み取り・書き込み禁止共有で開く（STGM_READ | STGM_SHARE_DENY_WRITE）</summary>
        private const uint STGM_READ_SHARE_DENY_WRITE = 0x00000020;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        public FileItem(string path)
        {
            Path = path;
        }

        /// <summary>パス</summary>
        public string Path { get; private set; }

        /// <summary>
        /// ファイルをルートフォルダに加える
        /// </summary>
        /// <returns>加えられた場合 true（ファイルが無い・読めない時は false）</returns>
        public bool AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            // Declared outside the try so the finally block can release the stream whether AddFile
            // succeeded or threw.
            IStream stream = null;
            try
            {
                // With PreserveSig = false, a failing HRESULT comes back as an exception, so a
                // missing or locked file ends up in the catch below.
                SHCreateStreamOnFile(Path, STGM_READ_SHARE_DENY_WRITE, out stream);
                // Only the file name is kept, so the file lands at the top level of rootItem:
                // C:\logs\a.txt becomes a.txt in the image.
                rootItem.AddFile(System.IO.Path.GetFileName(Path), stream);
                return true;
            }
            catch (Exception)
            {
                // Any failure, from opening the file or from AddFile, is reported only as false,
                // and the exception detail is dropped.
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    // FinalReleaseComObject drops every reference the runtime wrapper holds on the
                    // stream now, instead of waiting for garbage collection.
                    Marshal.FinalReleaseComObject(stream);
                }
            }
        }

        /// <summary>ファイルを読む IStream を作る</summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateStreamOnFile(string pszFile, uint grfMode, out IStream ppstm);
    }

    /// <summary>
    /// ディスクに載せるフォルダ（フォルダごとルートに置く）
    /// </summary>
    public class DirectoryItem : IMediaItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">フォルダのパス</param>
        public DirectoryItem(string path)
        {
            Path = path;
        }

        /// <summary>パス</summary>
        public string Path { get; private set; }

        /// <summary>
        /// フォルダを中身ごとルートフォルダに加える
        /// </summary>
        /// <returns>加えられた場合 true（フォルダが無い・読めない時は false）</returns>
        public bool AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            try
            {
                // The second argument true makes AddTree include the folder itself, so C:\data
                // appears as \data in the image rather than its contents spilling into the root.
                rootItem.AddTree(Path, true);
                return true;
            }
            catch (Exception)
            {
                // A missing or unreadable folder, or any other AddTree failure, is reported only
                // as false.
                return false;
            }
        }
    }
}
