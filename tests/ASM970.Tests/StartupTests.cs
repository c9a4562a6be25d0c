using System;
using System.IO;
using System.Linq;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.WriteLog;
using Xunit;

// Several test classes write the same registry keys, which Mono keeps in files that it does not
// guard across threads, so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASM970.Tests
{
    /// <summary>
    /// Start-up: the registry defaults App seeds and reads, and the controller log.
    /// </summary>
    public class StartupTests
    {
        private const string SystemKey = "SOFTWARE\\Lorvolin\\ASM970\\System";

        [Fact]
        public void GetRegData_SeedsMissingOrOutOfRangeValueWithDefault_AndKeepsStoredValue()
        {
            ClsRegAccess regi = new ClsRegAccess();
            regi.DeleteRegistry(SystemKey, "Day Format");

            // Missing: the default is returned and written (App.SetInitRegistry, model P).
            Assert.Equal(2, regi.getRegData(SystemKey, "Day Format", 2, 0, 4));
            Assert.Equal("2", regi.getRegIpData(SystemKey, "Day Format"));

            // Stored and in range: kept, whatever the default.
            Assert.Equal(2, regi.getRegData(SystemKey, "Day Format", 0, 0, 4));

            // Out of range: replaced by the default.
            regi.setRegData(SystemKey, "Day Format", 9);
            Assert.Equal(0, regi.getRegData(SystemKey, "Day Format", 0, 0, 4));
            Assert.Equal("0", regi.getRegIpData(SystemKey, "Day Format"));
        }

        [Fact]
        public void OutputLog_AppendsTextWithItsLevelToTodaysControllerLog()
        {
            ClsOutputCtrLog log = new ClsOutputCtrLog();
            string text = "[Error]Application_DispatcherUnhandledException " + Guid.NewGuid();

            log.OutputLog(text, LogLevel.ERROR);
            log.OutputLog(text, LogLevel.Information);

            string file = Path.Combine(log.getToolLogDir(), "Controller_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            string[] lines = File.ReadAllLines(file).Where(l => l.EndsWith(text)).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.Contains("[LV1] ", lines[0]);
            Assert.Contains("[LV2] ", lines[1]);
        }
    }
}
