/*
 * Shared helpers: a new temporary launcher folder, a free loopback port, and Python stub processes
 * whose output is read line by line with a timeout. Tests run one at a time because they change
 * static settings and environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Launcher.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    /// <summary>
    /// A fresh launcher folder for each test, and the stand-ins of stubs/ run as child processes.
    /// </summary>
    internal static class TestSupport
    {
        public static string NewLauncherFolder()
        {
            // The GUID in N format is 32 hex digits without hyphens.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"))).FullName;
            LauncherSettings.FolderLauncher = folder;
            return folder;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the listener stops at once so the caller can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts python3 stubs/NAME with the arguments and waits for its "listening" line.
        /// </summary>
        public static Process StartStub(string name, string arguments, string runtimeDir = null)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the nearest folder that holds stubs.
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("python3", $"\"{Path.Combine(folder, "stubs", name)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // This matches StandardOutputEncoding, so Cyrillic text printed by the stub decodes
            // correctly.
            start.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
            if (runtimeDir != null)
                start.EnvironmentVariables["XDG_RUNTIME_DIR"] = runtimeDir;
            Process stub = Process.Start(start);
            Assert.StartsWith("listening", ReadLine(stub));
            return stub;
        }

        public static string ReadLine(Process stub)
        {
            // This yields null once the stub's output has ended.
            Task<string> line = stub.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(TimeSpan.FromSeconds(20)), "the stand-in printed nothing");
            return line.Result;
        }

        public static void Stop(Process stub)
        {
            if (!stub.HasExited)
                stub.Kill();
            stub.Dispose();
        }
    }
}
