/*
 * The layout-server stand-in that serve.sh starts: what it has logged, and stopping and starting
 * it again.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Support
{
    public static class LayoutServer
    {
        private static string RunFolder
        {
            get { return Path.Combine(SiteFixture.RepositoryRoot, ".run"); }
        }

        private static string LogFile
        {
            get { return Path.Combine(RunFolder, "indesignserver.log"); }
        }

        public static long LogLength
        {
            get { return File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0; }
        }

        /// <summary>
        /// The calls logged since the log had the given length.
        /// </summary>
        public static string CallsSince(long logLength)
        {
            Thread.Sleep(500);
            var log = File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
            return log.Substring((int)logLength);
        }

        public static void Stop()
        {
            Stop(Path.Combine(RunFolder, "indesignserver.pid"));
        }

        public static void Start()
        {
            Start(18383, LogFile, Path.Combine(RunFolder, "indesignserver.pid"));
        }

        /// <summary>
        /// Starts a layout-server stand-in on the port, logging to the file; its process id goes
        /// to the pid file.
        /// </summary>
        public static void Start(int port, string logFile, string pidFile)
        {
            var exe = Path.Combine(SiteFixture.RepositoryRoot, "stubs/InDesignServer/bin/Debug/net48/InDesignServer.exe");
            var command = string.Format("nohup mono '{0}' {1} '{2}' > /dev/null 2>&1 & echo $! > '{3}'", exe, port, logFile, pidFile);
            using (var process = Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Stop(string pidFile)
        {
            using (var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())))
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
