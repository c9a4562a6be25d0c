/*
 * Wraps FtpWebRequest for reading, listing and uploading files on the control PCs, and ReadDays
 * adds failover from the main host to the backup. Every request goes through Create. IsUnavailable
 * separates the FTP file-unavailable reply, which the methods treat as a missing file or folder,
 * from other failures such as timeouts or refused connections, which still throw WebException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ASM970.Lib.LogSearch
{
    /// <summary>
    /// ログサーバ（制御PC）とのFTPアクセス。
    /// アドレスは呼び出し元の設定値（"IP" または "IP:ポート"）、匿名ログイン
    /// </summary>
    internal static class ClsLogFtp
    {
        #region 定数
        /// <summary>1回の要求の待ち時間(ms)</summary>
        private const int FTP_TIMEOUT = 10000;
        #endregion

        #region メソッド
        /// <summary>
        /// 日毎のログファイルを start～end の日数分読み、各行を渡す。
        /// 主系が読めない時は予備系を使う。ファイルが無い日は飛ばす
        /// </summary>
        /// <param name="ip">[0]主系 [1]予備系</param>
        /// <param name="pathFormat">ファイルパス（{0} に yyyyMMdd が入る）</param>
        /// <param name="start">開始日時</param>
        /// <param name="end">終了日時</param>
        /// <param name="onLine">1行ごとの処理</param>
        /// <returns>どちらかのサーバから読めたか</returns>
        public static bool ReadDays(string[] ip, string pathFormat, DateTime start, DateTime end, Action<string> onLine)
        {
            // Hosts are tried in array order and empty entries are skipped; only a WebException
            // moves on to the next host, while any other exception, including one thrown by
            // onLine, propagates.
            foreach (string host in ip)
            {
                if (string.IsNullOrEmpty(host))
                {
                    continue;
                }
                try
                {
                    List<string> lines = new List<string>();
                    // Every calendar day the range touches is read, so a start late on one day and
                    // an end early two days later reads three files; if start is after end, no
                    // file is read and the host still counts as reached.
                    for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
                    {
                        string text = Download(host, string.Format(pathFormat, day.ToString("yyyyMMdd")));
                        if (text != null)
                        {
                            lines.AddRange(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    // Lines for all days are gathered before any is handed on, so a host that
                    // fails part way delivers nothing, and the backup rereads every day without
                    // duplicates.
                    lines.ForEach(onLine);
                    // This is true even when every file was missing, because a missing file is not
                    // a host failure.
                    return true;
                }
                catch (WebException)
                {
                    // 次のサーバ（予備系）へ
                }
            }
            return false;
        }

        /// <summary>
        /// ファイルを読む
        /// </summary>
        /// <returns>内容（ファイルが無い時はnull）</returns>
        public static string Download(string host, string path)
        {
            try
            {
                using (WebResponse res = Create(host, path, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex) when (IsUnavailable(ex))
            {
                // The file-unavailable reply means the file does not exist; every other
                // WebException goes to the caller.
                return null;
            }
        }

        /// <summary>
        /// フォルダ内の名前一覧を取得する
        /// </summary>
        /// <returns>名前一覧（フォルダが無い時は空）</returns>
        public static List<string> List(string host, string path)
        {
            List<string> names = new List<string>();
            try
            {
                using (WebResponse res = Create(host, path, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            // GetFileName keeps only the last path segment, in case the server
                            // returns names with a folder prefix.
                            names.Add(Path.GetFileName(line));
                        }
                    }
                }
            }
            catch (WebException ex) when (IsUnavailable(ex))
            {
            }
            return names;
        }

        /// <summary>
        /// ファイルを送る（途中のフォルダは作る、既存は上書き）
        /// </summary>
        public static void Upload(string host, string dir, string localFile)
        {
            string made = "";
            // Each level is created in turn, so "OpeLog/PC1" requests "OpeLog/" and then
            // "OpeLog/PC1/"; an unavailable reply is taken to mean the folder already exists.
            foreach (string part in dir.Split('/'))
            {
                made += part + "/";
                try
                {
                    Create(host, made, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
                }
                catch (WebException ex) when (IsUnavailable(ex))
                {
                    // 既にある
                }
            }
            byte[] data;
            // FileShare.ReadWrite lets the file be read while another writer still has it open.
            using (FileStream fs = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
            }
            FtpWebRequest req = Create(host, made + Path.GetFileName(localFile), WebRequestMethods.Ftp.UploadFile);
            using (Stream st = req.GetRequestStream())
            {
                st.Write(data, 0, data.Length);
            }
            req.GetResponse().Close();
        }

        /// <summary>
        /// 要求を作る
        /// </summary>
        private static FtpWebRequest Create(string host, string path, string method)
        {
            // host is inserted as given, so an "IP:port" value becomes the URI authority with that
            // port.
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create("ftp://" + host + "/" + path);
            req.Method = method;
            req.Credentials = new NetworkCredential("anonymous", "asm970@");
            req.UsePassive = true;
            // KeepAlive false closes the control connection after each request; Timeout bounds the
            // wait for a response and ReadWriteTimeout each read or write on the data stream.
            req.KeepAlive = false;
            req.Timeout = FTP_TIMEOUT;
            req.ReadWriteTimeout = FTP_TIMEOUT;
            return req;
        }

        /// <summary>
        /// ファイル・フォルダが無い（または作れない）ことによる失敗か
        /// </summary>
        private static bool IsUnavailable(WebException ex)
        {
            FtpWebResponse res = ex.Response as FtpWebResponse;
            return res != null && res.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable;
        }
        #endregion
    }
}
