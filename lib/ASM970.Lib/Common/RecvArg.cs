using System;
using System.Collections.Generic;
using ASM970.Lib.WriteLog;

namespace ASM970.Lib.Common
{
    /// <summary>
    /// メッセージ通知イベントの引数
    /// </summary>
    public class RecvArg : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="e">元のイベント引数</param>
        /// <param name="myMes">メッセージ</param>
        public RecvArg(EventArgs e, string myMes)
        {
            MyMes = myMes;
            MyMesList = new List<string>();
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public string MyMes { get; set; }

        /// <summary>
        /// メッセージ一覧（変更された設定項目名など）
        /// </summary>
        public List<string> MyMesList { get; set; }

        /// <summary>
        /// ログ出力時のレベル
        /// </summary>
        public LogLevel LogLevel { get; set; }
    }
}
