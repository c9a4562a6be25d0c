using System.Threading;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 送信キューと送信スレッドの同期イベント
    /// </summary>
    internal class SyncEvents
    {
        /// <summary>
        /// キューに項目が追加された（送信スレッドが1回起きる）
        /// </summary>
        public EventWaitHandle NewItemEvent { get; } = new AutoResetEvent(false);
    }
}
