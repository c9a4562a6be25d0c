/*
 * Restores a minimized or maximized window to its normal size and brings it to the foreground
 * through two user32 calls.
 */
using System;
using System.Runtime.InteropServices;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Win32 API 呼び出し
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>最小化・最大化されたウィンドウを元に戻す</summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 起動中のウィンドウを元のサイズに戻して前面に出す
        /// </summary>
        /// <param name="hWnd">ウィンドウハンドル</param>
        public static void WakeupWindow(IntPtr hWnd)
        {
            // ShowWindowAsync posts the request to the window's own thread instead of waiting for
            // it; the results of both calls are ignored.
            ShowWindowAsync(hWnd, SW_RESTORE);
            SetForegroundWindow(hWnd);
        }
    }
}
