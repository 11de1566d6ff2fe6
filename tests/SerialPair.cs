/*
 * Creates a pseudo-terminal pair through a shell script on construction and stops it on Dispose,
 * throwing if the script exits non-zero. The repository root that locates the script is found
 * once, by walking up from the test binaries.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DtmSuite.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair for one test class: DtmEnd for the communication DTM's COM
    /// port, DeviceEnd for the device side.
    /// </summary>
    public sealed class SerialPair : IDisposable
    {
        public static readonly string Root = FindRoot();

        public SerialPair()
        {
            // Eight hex characters of a new Guid make the link names differ between pairs in the
            // temp directory.
            var name = Path.Combine(Path.GetTempPath(), "dtm-" + Guid.NewGuid().ToString("N")[..8]);
            DtmEnd = name + "-dtm";
            DeviceEnd = name + "-dev";
            Run("start", DtmEnd, DeviceEnd);
        }

        public string DtmEnd { get; }

        public string DeviceEnd { get; }

        /// <summary>
        /// Stop is given only the DTM end.
        /// </summary>
        public void Dispose() => Run("stop", DtmEnd);

        private static void Run(params string[] arguments)
        {
            var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", "serial", "serial-pair.sh"));
            foreach (var argument in arguments) start.ArgumentList.Add(argument);
            using var process = Process.Start(start);
            process.WaitForExit();
            if (process.ExitCode != 0) throw new InvalidOperationException("serial-pair.sh " + string.Join(" ", arguments) + " failed.");
        }

        private static string FindRoot()
        {
            // Starts at the test binaries and climbs parent directories until one holds the
            // solution file.
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "DtmSuite.sln"))) directory = directory.Parent;
            return directory.FullName;
        }
    }
}
