/*
 * Runs the console watcher end to end in a temporary folder and checks Drawer's placement
 * arithmetic. The first test drops a text file, a broken .jpg and a real photo into the input
 * folder, waits for the stamped copy in the output folder, then samples its pixels and the
 * captured console text; the second loads each anchor name and compares getPosition with
 * hand-worked corners.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Xunit;

namespace WatermarkDeamon.Tests
{
    public class DrawerTests
    {
        [Fact]
        public void StampsNewPhotoIntoOutputFolder()
        {
            // The relative paths resolve under dir because TestFolder.Enter makes it the current
            // folder; the mark is set at 0.5 transparency, bottom right, with margins 10 and 5.
            string dir = TestFolder.Enter("[Adresare]\nvstupni=in\nvystupni=out\n[Vodotisk]\nvodotisk=wm.png\ntransparent=0.5\n" +
                "[Pozice]\npos=bottomRight\nmargin_right=10\nmargin_bottom=5\n[JPG]\nkvalita=100\n");
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // left half red, right half the green that is keyed out
            using (var mark = new Bitmap(40, 20))
            using (var g = Graphics.FromImage(mark))
            {
                g.Clear(Color.FromArgb(255, 0, 255, 0));
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                mark.Save(Path.Combine(dir, "wm.png"), ImageFormat.Png);
            }
            using (var photo = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(photo))
            {
                g.Clear(Color.FromArgb(128, 128, 128));
                photo.Save(Path.Combine(dir, "photo.jpg"), ImageFormat.Jpeg);
            }
            File.WriteAllText(Path.Combine(dir, "note.txt"), "not a photo");
            File.WriteAllText(Path.Combine(dir, "broken.jpg"), "not a photo either");
            var console = new StringWriter();
            var stdout = Console.Out;
            // Console output is captured so the messages about broken.jpg can be checked; the
            // finally block restores it.
            Console.SetOut(console);

            var watch = new InotifyDir();
            watch.runWatch();
            try
            {
                // The wait ends once the watch loop reports it is watching, or fails after ten
                // seconds.
                Assert.True(SpinWait.SpinUntil(watch.isMonitoring, 10000));
                Thread.Sleep(1000); // isMonitoring turns true just before the watcher raises events
                File.Move(Path.Combine(dir, "note.txt"), Path.Combine(dir, "in", "note.txt"));
                File.Move(Path.Combine(dir, "broken.jpg"), Path.Combine(dir, "in", "broken.jpg"));
                File.Move(Path.Combine(dir, "photo.jpg"), Path.Combine(dir, "in", "photo.jpg"));
                string output = Path.Combine(dir, "out", "photo.jpg");
                Assert.True(SpinWait.SpinUntil(() => File.Exists(output), 20000));
                // The output can exist before it is fully written, so the test pauses before
                // reading it.
                Thread.Sleep(1000);
                using (var result = new Bitmap(new MemoryStream(File.ReadAllBytes(output))))
                {
                    // the mark's corner is at (200 - 40 - 10, 100 - 20 - 5) = (150, 75)
                    AssertNear(Color.FromArgb(191, 64, 64), result.GetPixel(160, 85));
                    // x 180 lies in the keyed-out green half, so the gray photo shows through.
                    AssertNear(Color.FromArgb(128, 128, 128), result.GetPixel(180, 85));
                    AssertNear(Color.FromArgb(128, 128, 128), result.GetPixel(100, 40));
                }
                Assert.False(File.Exists(Path.Combine(dir, "out", "note.txt")));
                // a .jpg that is no image is reported as such and does not end the process
                Assert.Contains("broken.jpg has not been watermarked", console.ToString());
                Assert.DoesNotContain("broken.jpg has been just watermarked", console.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                // Stopping in finally ends the watcher thread even when an assertion fails.
                watch.stopDeamon();
            }
        }

        static void AssertNear(Color expected, Color actual)
        {
            // JPEG is lossy, so each channel may stray from the expected value by less than 24.
            Assert.True(Math.Abs(expected.R - actual.R) < 24 && Math.Abs(expected.G - actual.G) < 24 && Math.Abs(expected.B - actual.B) < 24,
                "expected about " + expected + ", got " + actual);
        }

        [Fact]
        public void GetPositionPlacesEachAnchorLessMargins()
        {
            // photo 1001 x 601, mark 100 x 50; margins move x by 1 - 2 and y by 4 - 8
            var expected = new[] {
                Tuple.Create("topLeft", -1, -4), Tuple.Create("topRight", 900, -4),
                Tuple.Create("bottomLeft", -1, 547), Tuple.Create("bottomRight", 900, 547),
                Tuple.Create("topCenter", 449, -4), Tuple.Create("bottomCenter", 449, 547),
                Tuple.Create("middleCenter", 449, 271), Tuple.Create("middleLeft", -1, 271),
                Tuple.Create("middleRight", 900, 271), Tuple.Create("center", 0, 0) };
            foreach (var anchor in expected)
            {
                TestFolder.Enter("[Pozice]\npos=" + anchor.Item1 + "\nmargin_left=1\nmargin_right=2\nmargin_top=4\nmargin_bottom=8\n");
                var drawer = new Drawer();
                drawer.loadConfig();
                // Each anchor adds margin_left - margin_right to x and margin_top - margin_bottom
                // to y, and centering rounds down: topRight x is 1001 - 100 + 1 - 2 = 900,
                // middleCenter y is (601 - 50) / 2 + 4 - 8 = 271; "center" gives (0, 0).
                Assert.Equal(new[] { anchor.Item2, anchor.Item3 }, drawer.getPosition(1001, 601, 100, 50));
            }
        }
    }
}
