/*
 * Creates an InotifyDir, runs its runWatch, then waits for a key press before exiting.
 */
using System;

namespace WatermarkDeamon
{
    class Program
    {
        static void Main(string[] args)
        {
            InotifyDir dir = new InotifyDir();
            dir.runWatch();
            Console.Write(Environment.NewLine + "Press any key to exit...");
            Console.ReadKey();
        }
    }
}
