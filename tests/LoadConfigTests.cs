/*
 * Checks that loadConfig reads folders, mark file and margins from config.ini in the current
 * folder, and that each setting is empty when the file is absent.
 */
using Xunit;

namespace WatermarkDeamon.Tests
{
    public class LoadConfigTests
    {
        [Fact]
        public void ReadsSettingsWithNamesInAnyCase()
        {
            // Spaces around keys and values are trimmed and names match in any case, so [pozice]
            // and VYSTUPNI still count.
            TestFolder.Enter("[Adresare]\nvstupni = /photos/in \nVYSTUPNI=/photos/out\n" +
                "[Vodotisk]\nvodotisk=wm.png\n[pozice]\nPos=topLeft\nmargin_left=7\nmargin_top=3\n");
            var drawer = new Drawer();
            drawer.loadConfig();
            Assert.Equal("/photos/in", drawer.WorkingDirectory);
            Assert.Equal("/photos/out", drawer.OutputFolder);
            Assert.Equal("wm.png", drawer.imgWatermarkFile);
            // margin_right and margin_bottom are missing and count as zero
            Assert.Equal(new[] { 7, 3 }, drawer.getPosition(800, 600, 100, 50));
        }

        [Fact]
        public void MissingConfigFileGivesEmptySettings()
        {
            TestFolder.Enter(null);
            var drawer = new Drawer();
            drawer.loadConfig();
            Assert.Equal("", drawer.WorkingDirectory);
            Assert.Equal("", drawer.OutputFolder);
            Assert.Equal("", drawer.imgWatermarkFile);
        }
    }
}
