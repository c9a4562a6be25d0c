/*
 * Tests the cropping settings of the left panel, which keeps one ClsCroppingInfo per camera key of
 * the form "ip number". Save writes a single camera's entry, together with its target, to
 * Cropping.xml in SpecifiedDirPath, and Load reads every entry back into Infos. Also checks the
 * resolution limit used to decide whether cropping is supported. Each test gets its own temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ASM970.control.GUI.LPanel;
using ASM970.Lib.RemoteTransObject;
using Xunit;

namespace ASM970.Tests
{
    /// <summary>
    /// The non-WPF parts of the main-window panels: the cropping settings of the left panel.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>Settings folder of one test</summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "asm970-panel-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty folder of
        /// its own.
        /// </summary>
        public PanelTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static ClsCroppingInfo crop(int width, int height)
        {
            // Only the base size of Crop5A_ID1 is set, which is all the assertions read back.
            return new ClsCroppingInfo { Crop5A_ID1 = new ClsCroppingAreaInfo { BaseWidth = width, BaseHeight = height } };
        }

        [Fact]
        public void CroppingSettings_SavedPerCamera_AreLoadedBack_AndARemovedKeyLeavesTheFile()
        {
            ClsCroppingSettings saved = new ClsCroppingSettings { SpecifiedDirPath = m_dir };
            saved.Infos["10.0.0.1 1"] = crop(1920, 1080);
            saved.Infos["10.0.0.2 3"] = crop(1280, 720);
            saved.Save("10.0.0.1", "1", ClsCroppingSettings.SaveTargetType.All);
            saved.Save("10.0.0.2", "3", ClsCroppingSettings.SaveTargetType.microSDOnly);
            // Saving again replaces the camera's entry instead of adding a second one.
            saved.Infos["10.0.0.1 1"] = crop(640, 480);
            saved.Save("10.0.0.1", "1", ClsCroppingSettings.SaveTargetType.All);

            // A new instance that reads the same folder shows what actually reached the file.
            ClsCroppingSettings loaded = new ClsCroppingSettings { SpecifiedDirPath = m_dir };
            loaded.Load();
            Assert.Equal(new[] { "10.0.0.1 1", "10.0.0.2 3" }, loaded.Infos.Keys.OrderBy(k => k));
            Assert.Equal(640, loaded.Infos["10.0.0.1 1"].Crop5A_ID1.BaseWidth);
            Assert.Equal(720, loaded.Infos["10.0.0.2 3"].Crop5A_ID1.BaseHeight);
            // Each camera is a Camera element, with its Key and Target held as attributes.
            Assert.Equal("microSDOnly", (string)XElement.Load(Path.Combine(m_dir, "Cropping.xml")).Elements("Camera").Single(e => (string)e.Attribute("Key") == "10.0.0.2 3").Attribute("Target"));

            // A setting dropped from Infos (out of the supported range) is removed from the file by its Save.
            loaded.Infos.Remove("10.0.0.2 3");
            loaded.Save("10.0.0.2", "3", ClsCroppingSettings.SaveTargetType.microSDOnly);
            // Loading again replaces the first instance's Infos with the file's contents, which
            // now hold only the remaining key.
            saved.Load();
            Assert.Equal(new[] { "10.0.0.1 1" }, saved.Infos.Keys);
        }

        [Theory]
        [InlineData(1921, 1080, 1920, 1080, false)]
        [InlineData(3840, 2160, 0, 0, true)]
        public void CroppingResolution_IsSupportedUpToTheCommonLimit_WhereZeroMeansNoLimit(int width, int height, int supportWidth, int supportHeight, bool supported)
        {
            // A width of 1921 is over the 1920 limit, so it is not supported. A limit of 0 by 0
            // sets no bound, so even 3840 by 2160 is accepted.
            Assert.Equal(supported, ClsCroppingFunc.IsSupportCroppingResolution(width, height, supportWidth, supportHeight));
        }
    }
}
