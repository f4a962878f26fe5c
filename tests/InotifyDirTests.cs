/*
 * Checks that runWatch returns while the background loop watches and stopDeamon ends it, and that
 * a missing input folder makes DoWork return without ever monitoring.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace WatermarkDeamon.Tests
{
    public class InotifyDirTests
    {
        [Fact]
        public void RunWatchReturnsWhileWatchingAndStopDeamonEndsIt()
        {
            string dir = TestFolder.Enter("[Adresare]\nvstupni=in\n");
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            var watch = new InotifyDir();
            watch.runWatch();
            Assert.True(SpinWait.SpinUntil(watch.isMonitoring, 10000));
            watch.stopDeamon();
            Assert.False(watch.isMonitoring());
        }

        [Fact]
        public void MissingInputFolderNeverMonitors()
        {
            TestFolder.Enter("[Adresare]\nvstupni=missing\n");
            var watch = new InotifyDir();
            // DoWork runs on a thread of its own so Join can show it returns within ten seconds.
            var work = new Thread(watch.DoWork);
            work.Start();
            Assert.True(work.Join(10000));
            Assert.False(watch.isMonitoring());
        }
    }
}
