/*
 * Keeps the panel's face-matching alarm list, newest first and capped at MaxCount. It also
 * remembers the IDs of alarms deleted for good, so that neither a full reload nor a live arrival
 * can bring them back. Reload rebuilds the list from a server query, Add pushes one live alarm to
 * the front, Delete removes one, and CountByCamera summarises what remains.
 */
using System.Collections.Generic;
using System.Linq;
using ASM970.control.GUI.FMPanel.Genetec.Sdk;

namespace ASM970.control.GUI.FMPanel.FaceMatching
{
    /// <summary>
    /// 顔照合パネルのアラーム一覧（新しい順）。完全に削除したアラームは読み直しても戻らない
    /// </summary>
    internal class FaceAlarmList
    {
        /// <summary>完全に削除したアラームのID</summary>
        private readonly HashSet<long> m_Deleted = new HashSet<long>();

        /// <summary>一覧（新しい順）</summary>
        internal List<FaceAlarm> Items { get; } = new List<FaceAlarm>();

        /// <summary>表示する最大数（レジストリ FaceMatching\DisplayFaceMaxNum）</summary>
        internal int MaxCount { get; set; } = 100;

        /// <summary>
        /// サーバから得た一覧に置き換える
        /// </summary>
        internal void Reload(IEnumerable<FaceAlarm> alarms)
        {
            Items.Clear();
            // Filtering runs before Take, so deleted IDs don't use up places: with MaxCount 100
            // and 3 of 150 results deleted, the 100 newest of the other 147 are kept.
            Items.AddRange(alarms.Where(a => !m_Deleted.Contains(a.Id)).OrderByDescending(a => a.Time).Take(MaxCount));
        }

        /// <summary>
        /// 届いたアラームを先頭に加える（最大数を超えた古いものは落とす）
        /// </summary>
        internal void Add(FaceAlarm alarm)
        {
            if (m_Deleted.Contains(alarm.Id))
            {
                return;
            }
            // Goes in at index 0 without comparing times, so the order here rests on arrival
            // order.
            Items.Insert(0, alarm);
            if (Items.Count > MaxCount)
            {
                // Trims everything past MaxCount in one call: with 100 items and MaxCount 100, the
                // new alarm makes 101, and the oldest, now at index 100, is dropped.
                Items.RemoveRange(MaxCount, Items.Count - MaxCount);
            }
        }

        /// <summary>
        /// 一覧から削除する
        /// </summary>
        /// <param name="alarm">アラーム</param>
        /// <param name="perfectly">true:完全に削除（false なら次の読み直しで戻る）</param>
        internal void Delete(FaceAlarm alarm, bool perfectly)
        {
            Items.Remove(alarm);
            if (perfectly)
            {
                // Recorded by ID, not by object, so a reloaded copy of the same alarm is filtered
                // too.
                m_Deleted.Add(alarm.Id);
            }
        }

        /// <summary>
        /// カメラごとのアラーム数（レポート、カメラリストID順）
        /// </summary>
        internal List<KeyValuePair<uint, int>> CountByCamera()
        {
            // Alarms with no camera are counted under key 0, which therefore sorts first.
            return Items.GroupBy(a => a.Camera == null ? 0u : a.Camera.CamListId)
                        .OrderBy(g => g.Key)
                        .Select(g => new KeyValuePair<uint, int>(g.Key, g.Count()))
                        .ToList();
        }
    }
}
