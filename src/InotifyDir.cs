using System.Threading;

namespace WatermarkDeamon
{
    /// <summary>
    /// The console's Daemon, with no form: runWatch starts DoWork's watch loop on a background
    /// thread and returns, so Program can wait for a key while photos are stamped.
    /// </summary>
    class InotifyDir : Daemon
    {
        public InotifyDir() : base(null)
        {
        }

        public void runWatch()
        {
            new Thread(DoWork) { IsBackground = true }.Start();
        }
    }
}
