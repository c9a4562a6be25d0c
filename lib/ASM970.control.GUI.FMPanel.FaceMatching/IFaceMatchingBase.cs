using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ASM970.Lib.XML;
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;

namespace ASM970.control.GUI.FMPanel.FaceMatching
{
    /// <summary>
    /// 顔照合画面（別ウィンドウの FMWindow、または主画面に埋め込んだ UCFaceMatchingBase）
    /// </summary>
    public interface IFaceMatchingBase
    {
        #region イベント
        /// <summary>カメラ選択・再生の要求</summary>
        event VideoControlEventHandler VideoControl;

        /// <summary>顔照合アラームが届いた</summary>
        event EventHandler<UCFaceMatchingBase.AlarmNoticeEventArgs> FaceMatchingAlarmEvent;

        /// <summary>メッセージ表示（sender がメッセージ文字列）</summary>
        event EventHandler onMsgDisplay;

        /// <summary>操作ログ（sender が object[]{ clsCtrlOpeLog.Face.FaceMon.OpeType, 文字列 }）</summary>
        event EventHandler onOpeLogWrite;
        #endregion

        #region 設定
        /// <summary>XMLサーバ情報</summary>
        XMLServerInfo XMLSververInfo { get; set; }

        /// <summary>アラームが届いたらアラームページに切り替える</summary>
        bool AlarmAutoChange { get; set; }

        /// <summary>類似度スライダーを表示する</summary>
        bool SimilarityVisibled { get; set; }

        /// <summary>レポートページを表示する</summary>
        bool ReportPageVisibled { get; set; }

        /// <summary>開始ページ</summary>
        int StartPage { get; set; }

        /// <summary>表示のたびに最新のアラーム一覧を取得する</summary>
        bool GetLatestAlarm { get; set; }

        /// <summary>アラーム削除時に確認する</summary>
        bool ConfirmAlmDel { get; set; }

        /// <summary>削除したアラームを読み直しても戻さない</summary>
        bool IsAlarmDeletePerfectry { get; set; }

        /// <summary>サムネイルの大きさ（1～5）</summary>
        int ThumbSlideValue { get; }

        /// <summary>顔検索・KnowWho検索の実行中</summary>
        bool IsSearchTheadStarting { get; }

        /// <summary>幅</summary>
        double Width { get; }

        /// <summary>最小の幅</summary>
        int MinWidth { get; }

        /// <summary>最小の高さ</summary>
        int MinHeight { get; }
        #endregion

        #region 操作
        /// <summary>言語を指定する</summary>
        void SetCulture(int langType);

        /// <summary>日時の表示書式を指定する</summary>
        void SetDayFormat(int dayType, int timeType);

        /// <summary>レジストリ FaceMatching の設定値を渡す</summary>
        void SetFaceData(Dictionary<string, int> setting);

        /// <summary>XMLサーバ情報から顔認識サーバに接続する</summary>
        void SetupDataFromXML();

        /// <summary>表示する</summary>
        void Show(bool def, int settingWidth);

        /// <summary>表示してアラームページを開く（アラーム受信時）</summary>
        void ShowByAlarm(bool def, int settingWidth);

        /// <summary>表示してアラームページを開く（ポップアップの「アラームリストへ」）</summary>
        void ShowByAlarmListClick(bool def, int settingWidth);

        /// <summary>主画面の幅を伝える</summary>
        void SetWidth(double wd, bool def);

        /// <summary>隠す</summary>
        void Close();

        /// <summary>顔認識サーバから切断する</summary>
        void Dispose();

        /// <summary>位置・大きさ・最大化（1:最大化）を指定する</summary>
        void SetDispData(int top, int left, int width, int height, int maximized);

        /// <summary>位置・大きさ・最大化を得る（false:保存するものが無い）</summary>
        bool GetDispData(out int top, out int left, out int width, out int height, out int maximized);

        /// <summary>顔を検索の1に置いて検索する</summary>
        void ThisFaceTo1Click(object sender, TimelineIconContextMenuEventArgs e);

        /// <summary>KnowWho：顔の人物を探す</summary>
        void SetKnowWhoImage(BitmapImage img, int opeNo, UCKnowWhoSearch.KnowWhoData data);
        #endregion
    }
}
