using System;
using System.Collections.Generic;
using System.Linq;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FMPanel.Genetec.Sdk;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Face matching: the panel's alarm list (delete, reload, report).
    /// </summary>
    public class FaceMatchingTests
    {
        private static FaceAlarm Alarm(long id, int hour, uint camera)
        {
            return new FaceAlarm { Id = id, Time = new DateTime(2024, 3, 5, hour, 0, 0), Camera = new Camera { CamListId = camera } };
        }

        [Fact]
        public void AlarmList_DeletedAlarmsComeBackOnReloadUnlessDeletedPerfectly_AndTheListStaysCapped()
        {
            FaceAlarm a1 = Alarm(1, 9, 100042), a2 = Alarm(2, 10, 100042), a3 = Alarm(3, 11, 100007);
            List<FaceAlarm> server = new List<FaceAlarm> { a1, a2, a3 };
            FaceAlarmList list = new FaceAlarmList { MaxCount = 2 };

            list.Reload(server);
            Assert.Equal(new long[] { 3, 2 }, list.Items.Select(a => a.Id));

            // Not perfectly: only gone from the view until the next "latest alarm list".
            list.Delete(a3, false);
            Assert.Equal(new long[] { 2 }, list.Items.Select(a => a.Id));
            list.Reload(server);
            Assert.Equal(new long[] { 3, 2 }, list.Items.Select(a => a.Id));

            // Perfectly: neither a reload nor the server sending it again brings it back.
            list.Delete(a3, true);
            list.Reload(server);
            Assert.Equal(new long[] { 2, 1 }, list.Items.Select(a => a.Id));
            list.Add(a3);
            list.Add(Alarm(4, 12, 100007));
            Assert.Equal(new long[] { 4, 2 }, list.Items.Select(a => a.Id));

            // The report counts the listed alarms per camera.
            Assert.Equal(new[] { new KeyValuePair<uint, int>(100007, 1), new KeyValuePair<uint, int>(100042, 1) }, list.CountByCamera());
        }
    }
}
