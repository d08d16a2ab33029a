using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace FlightsDAL.Tests
{
    // Gives each test run a fresh local data folder (LocalApplicationData comes from XDG_DATA_HOME on Linux),
    // so that FlightsDAO.Instance starts from the shipped database and not from what earlier runs left behind.
    static class TestDataFolder
    {
        public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FlightsDAL.Tests");

        [ModuleInitializer]
        internal static void Init()
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);
        }
    }
}
