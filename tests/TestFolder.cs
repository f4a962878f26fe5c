using System.IO;
using Xunit;

// The tests change the process's current folder, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WatermarkDeamon.Tests
{
    static class TestFolder
    {
        /// <summary>Makes a new temporary folder holding config.ini (none if ini is null) the current folder.</summary>
        public static string Enter(string ini)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            if (ini != null)
                File.WriteAllText(Path.Combine(dir, "config.ini"), ini);
            Directory.SetCurrentDirectory(dir);
            return dir;
        }
    }
}
