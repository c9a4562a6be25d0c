/*
 * Queries a unit server's PostgreSQL database for recording spans and alarm history and hands the
 * rows back through events tagged with the timeline mode and server address. Every operation opens
 * its own connection through Connect, which builds the connection string from the constants and
 * PortNo. GetRecordData runs synchronously and raises its event on the calling thread only on
 * success, while GetAimDataAsync connects synchronously, runs the query on a Task and always
 * raises its event, passing null when the query fails.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ASM970.Lib.WriteLog;
using Npgsql;

namespace ASM970.Lib.ClsPostgreSQL
{
    /// <summary>
    /// 問い合わせ結果を返すデリゲート（タイムラインのモード付き）
    /// </summary>
    /// <param name="mode">問い合わせたタイムライン (0:単独再生 1:同期再生)</param>
    /// <param name="ipa">問い合わせたサーバのIPアドレス</param>
    /// <param name="dt">結果（問い合わせに失敗したときはnull）</param>
    public delegate void RequestReturnDelegateMode(int mode, string ipa, DataTable dt);

    /// <summary>
    /// ユニットのサーバ(PostgreSQL)から録画データとアラーム履歴を取得するクラス
    /// </summary>
    public class ClsPostgreSQLAcc
    {
        #region 定数
        /// <summary>データベース名</summary>
        private const string DB_NAME = "asm970";
        /// <summary>ユーザ名</summary>
        private const string DB_USER = "postgres";
        /// <summary>パスワード</summary>
        private const string DB_PASSWORD = "postgres";

        /// <summary>
        /// 録画データ：期間に掛かる録画。カメラIDはタイムラインと同じキー
        /// （グローバル番号でなければ ユニットID*100000+カメラID）
        /// </summary>
        private const string SQL_RECORD =
            "SELECT camera_id AS \"CameraID\", start_time AS \"StartTime\", end_time AS \"EndTime\" " +
            "FROM (SELECT CASE WHEN @isGlobal THEN camera_id ELSE unit_id * 100000 + camera_id END AS camera_id, " +
            "start_time, end_time FROM rec_data) r " +
            "WHERE camera_id = ANY(@ids) AND start_time <= @end AND end_time >= @start " +
            "ORDER BY camera_id, start_time";

        /// <summary>
        /// アラーム履歴：期間内に発生したアラーム（グローバル番号でなければユニットで絞る）
        /// </summary>
        private const string SQL_ALARM =
            "SELECT alarm_id AS \"AlarmID\", alarm_time AS \"AlarmTime\" FROM alm_data " +
            "WHERE (@isGlobal OR unit_id = @unit) AND alarm_id = ANY(@ids) AND alarm_time BETWEEN @start AND @end " +
            "ORDER BY alarm_time";
        #endregion

        #region イベント
        /// <summary>
        /// 録画データの取得結果
        /// </summary>
        public event RequestReturnDelegateMode onRecordDataReturn;

        /// <summary>
        /// アラーム履歴の取得結果
        /// </summary>
        public event RequestReturnDelegateMode onAlmDataReturn;
        #endregion

        #region プロパティ
        /// <summary>
        /// サーバのポート番号
        /// </summary>
        public int PortNo { get; set; } = 5432;
        #endregion

        #region 公開メソッド
        /// <summary>
        /// サーバのデータベースに接続できるか
        /// </summary>
        /// <param name="ipa">サーバのIPアドレス</param>
        /// <returns>true:接続できる false:接続できない</returns>
        public bool IsStatusActive(string ipa)
        {
            try
            {
                // Success only means that a connection opened; the using block closes it again at
                // once.
                using (Connect(ipa))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable host or a refused login, is logged and
                // reported as false.
                ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsPostgreSQLAcc IsStatusActive IPA=" + ipa + " " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }

        /// <summary>
        /// カメラの録画データを取得し、onRecordDataReturnで返す
        /// </summary>
        /// <param name="camIDs">カメラID（'200005' のように引用符付き）</param>
        /// <param name="ipa">サーバのIPアドレス</param>
        /// <param name="start">期間の開始</param>
        /// <param name="end">期間の終了</param>
        /// <param name="mode">タイムライン (0:単独再生 1:同期再生)</param>
        /// <param name="isGlobal">カメラIDがグローバル番号か</param>
        /// <returns>0:成功 -1:失敗</returns>
        public int GetRecordData(string[] camIDs, string ipa, DateTime start, DateTime end, int mode, bool isGlobal)
        {
            DataTable dt = new DataTable("RecordData");
            try
            {
                using (NpgsqlConnection con = Connect(ipa))
                using (NpgsqlCommand cmd = new NpgsqlCommand(SQL_RECORD, con))
                {
                    // With isGlobal false the query compares against unit_id * 100000 + camera_id,
                    // so unit 2 camera 5 matches the key 200005; with true it compares camera_id
                    // directly.
                    cmd.Parameters.AddWithValue("isGlobal", isGlobal);
                    // Each ID has its quotes replaced by spaces, so "'200005'" becomes " 200005 ",
                    // which int.Parse accepts because surrounding whitespace is allowed; a
                    // non-numeric ID throws, and the call returns -1 without raising the event.
                    cmd.Parameters.AddWithValue("ids", camIDs.Select(id => int.Parse(id.Replace('\'', ' '))).ToArray());
                    // A recording is returned when it overlaps the range at all, that is, it
                    // starts no later than end and ends no earlier than start; rows are ordered by
                    // camera key, then start time.
                    cmd.Parameters.AddWithValue("start", start);
                    cmd.Parameters.AddWithValue("end", end);
                    new NpgsqlDataAdapter(cmd).Fill(dt);
                }
            }
            catch (Exception ex)
            {
                ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsPostgreSQLAcc GetRecordData IPA=" + ipa + " " + ex.Message, LogLevel.ERROR);
                return -1;
            }
            // The event fires on the calling thread before the method returns; an empty table
            // means the query ran but nothing overlapped.
            if (onRecordDataReturn != null)
            {
                onRecordDataReturn(mode, ipa, dt);
            }
            return 0;
        }

        /// <summary>
        /// アラーム履歴の取得を始める。結果は別スレッドからonAlmDataReturnで返す
        /// </summary>
        /// <param name="almIDs">アラームID（'3' のように引用符付き）</param>
        /// <param name="unitID">ユニットID</param>
        /// <param name="ipa">サーバのIPアドレス</param>
        /// <param name="start">期間の開始</param>
        /// <param name="end">期間の終了</param>
        /// <param name="mode">タイムライン (0:単独再生 1:同期再生)</param>
        /// <param name="isGlobal">アラームIDがグローバル番号か</param>
        /// <returns>0:取得開始 -1:接続できない</returns>
        public int GetAimDataAsync(string[] almIDs, int unitID, string ipa, DateTime start, DateTime end, int mode, bool isGlobal)
        {
            NpgsqlConnection con;
            try
            {
                // Only a failure to connect shows in the return value; the caller then gets -1 and
                // no event.
                con = Connect(ipa);
            }
            catch (Exception ex)
            {
                ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsPostgreSQLAcc GetAimDataAsync IPA=" + ipa + " " + ex.Message, LogLevel.ERROR);
                return -1;
            }
            // The open connection is handed to the task, which owns it and disposes it after the
            // query.
            Task.Run(() =>
            {
                DataTable dt = new DataTable("AlarmData");
                try
                {
                    using (con)
                    using (NpgsqlCommand cmd = new NpgsqlCommand(SQL_ALARM, con))
                    {
                        // With isGlobal true the unit filter is skipped; otherwise only rows with
                        // this unit_id count, and alarm_time must fall between start and end
                        // inclusive, with rows ordered by time.
                        cmd.Parameters.AddWithValue("isGlobal", isGlobal);
                        cmd.Parameters.AddWithValue("unit", unitID);
                        // Parsing runs inside the task, so a malformed ID gives a null table
                        // through the event rather than a -1 return.
                        cmd.Parameters.AddWithValue("ids", almIDs.Select(id => int.Parse(id.Replace('\'', ' '))).ToArray());
                        cmd.Parameters.AddWithValue("start", start);
                        cmd.Parameters.AddWithValue("end", end);
                        new NpgsqlDataAdapter(cmd).Fill(dt);
                    }
                }
                catch (Exception ex)
                {
                    ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsPostgreSQLAcc GetAimDataAsync IPA=" + ipa + " " + ex.Message, LogLevel.ERROR);
                    dt = null;
                }
                // The event is raised on a pool thread, possibly after this method has returned 0,
                // and dt is null whenever the query failed.
                if (onAlmDataReturn != null)
                {
                    onAlmDataReturn(mode, ipa, dt);
                }
            });
            return 0;
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// サーバのデータベースに接続する
        /// </summary>
        /// <param name="ipa">サーバのIPアドレス</param>
        /// <returns>開いた接続</returns>
        private NpgsqlConnection Connect(string ipa)
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
            csb.Host = ipa;
            csb.Port = PortNo;
            csb.Database = DB_NAME;
            csb.Username = DB_USER;
            csb.Password = DB_PASSWORD;
            // The returned connection is already open and belongs to the caller, who has to
            // dispose it.
            NpgsqlConnection con = new NpgsqlConnection(csb.ConnectionString);
            con.Open();
            return con;
        }
        #endregion
    }
}
