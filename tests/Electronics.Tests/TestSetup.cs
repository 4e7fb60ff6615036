using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The diagram, the navigator, the linear-chart settings and the licence user are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// Runs the tests under the invariant culture and keeps the per-user PDK catalogue in a
    /// folder of their own.
    /// </summary>
    internal static class TestSetup
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "electronics-tests-" + Environment.ProcessId);

        [ModuleInitializer]
        internal static void Initialize()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            // GetFolderPath returns "" for a folder that does not exist.
            Directory.CreateDirectory(Path.Combine(Home, "share"));
            Directory.CreateDirectory(Path.Combine(Home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        }

        /// <summary>
        /// A new empty folder for one test's files.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Home, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
