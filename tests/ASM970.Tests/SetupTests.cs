/*
 * Tests how setup items move between the registry and the settings page. Each test seeds known
 * registry values, has every ClsSetupItem Read them, edits some Values, and calls
 * ClsSetupItem.WriteChanged. WriteChanged writes valid changed values and returns the written
 * items in list order. Invalid values are neither written nor kept: the item goes back to the
 * value it read.
 */
using System.Linq;
using ASM970.Lib.RegistryAccess;
using ASM970.control.GUI.Setup;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// Setup window: what a settings page's Submit writes to the registry.
    /// </summary>
    public class SetupTests
    {
        /// <summary>
        /// Both keys are real registry paths that ClsRegAccess reads and writes, so the tests seed
        /// every value they compare against.
        /// </summary>
        private const string SystemKey = "SOFTWARE\\Lorvolin\\ASM970\\System";
        private const string AppKey = "SOFTWARE\\Lorvolin\\ASM970\\Application";

        [Fact]
        public void Submit_WritesChangedValuesThatWindow1Reads_AndNamesThemInOrder()
        {
            ClsRegAccess reg = new ClsRegAccess();
            // Seeding baseline values fixes what Read loads, so only the three edits below count
            // as changes.
            reg.setRegData(SystemKey, "Time Format", 0);
            reg.setRegData(SystemKey, "Download", 30);
            reg.setRegData(AppKey, "AppFilePath", "");
            // (StartupTests owns "Day Format", so this page is read without it.)
            ClsSetupItem[] items = ClsSetupItems.Sys().Where(i => i.Name != "Day Format").Concat(ClsSetupItems.App()).ToArray();
            foreach (ClsSetupItem item in items)
            {
                item.Read(reg);
            }
            items.Single(i => i.Name == "Download").Value = "10";
            items.Single(i => i.Name == "Time Format").Value = "1";
            items.Single(i => i.Name == "AppFilePath").Value = "\"C:\\Program Files\\Tool\\tool.exe\" /s";

            // Each written name becomes one MySetRegistMes; unchanged items are not named.
            Assert.Equal(new[] { "Time Format", "Download", "AppFilePath" }, ClsSetupItem.WriteChanged(items, reg).Select(i => i.Name));
            // A successful write clears each item's changed flag.
            Assert.False(items.Any(i => i.IsChanged));

            // Window1.opeGetDataSystem and opeExternalApplication read them back.
            Assert.Equal(1, reg.getRegData(SystemKey, "Time Format", 0, 0, 1));
            // getRegData with bounds 5 and 30 is the same range the Download item enforces.
            Assert.Equal(10, reg.getRegData(SystemKey, "Download", 30, 5, 30));
            Assert.Equal("\"C:\\Program Files\\Tool\\tool.exe\" /s", reg.getRegData(AppKey, "AppFilePath", string.Empty));
        }

        [Fact]
        public void Submit_SkipsAndRevertsValueOutsideRangeOrNotANumber()
        {
            ClsRegAccess reg = new ClsRegAccess();
            reg.setRegData(SystemKey, "Download", 20);
            reg.setRegData(SystemKey, "FtpInterval", 60);
            ClsSetupItem[] items = ClsSetupItems.Sys().Where(i => i.Name != "Day Format").ToArray();
            foreach (ClsSetupItem item in items)
            {
                item.Read(reg);
            }
            ClsSetupItem download = items.Single(i => i.Name == "Download");
            ClsSetupItem ftp = items.Single(i => i.Name == "FtpInterval");
            // 31 is one above the Download maximum of 30, and "1h" is not a number.
            download.Value = "31";
            ftp.Value = "1h";
            Assert.False(download.IsValid);

            // Neither value is written, so nothing is named.
            Assert.Empty(ClsSetupItem.WriteChanged(items, reg));
            Assert.Equal("20", download.Value);
            Assert.Equal("60", ftp.Value);
            // getRegIpData returns the stored value as a string, which confirms the registry kept
            // the seeded values.
            Assert.Equal("20", reg.getRegIpData(SystemKey, "Download"));
            Assert.Equal("60", reg.getRegIpData(SystemKey, "FtpInterval"));
        }
    }
}
