using ASM970.Lib.OperationLog;

namespace ASM970.Lib
{
    /// <summary>
    /// 操作ログ：同期再生制御（対象はカメラID）
    /// </summary>
    public static class SyncCtl
    {
        /// <summary>操作</summary>
        public enum OpeType { SyncStop, SyncReversePlay, SyncPlay, SyncFF, SyncRW, SyncNextFrame, SyncPrevFrame, SyncRev, SyncDisp }

        /// <summary>書く</summary>
        public static void Write(OpeType ope, int target, bool isError) { clsCtrlOpeLog.WriteRecord(ope, isError, target); }
    }

    /// <summary>
    /// 操作ログ：単独再生制御（対象はカメラID）
    /// </summary>
    public static class InstCtl
    {
        /// <summary>操作</summary>
        public enum OpeType { PlayStop, PlayReversePlay, PlayPlay, PlayFF, PlayRW, PlayNextFrame, PlayPrevFrame, PlayRev, PlayDisp }

        /// <summary>書く</summary>
        public static void Write(OpeType ope, int target, bool isError) { clsCtrlOpeLog.WriteRecord(ope, isError, target); }
    }
}
