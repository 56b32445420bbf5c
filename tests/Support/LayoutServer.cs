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
            var pidFile = Path.Combine(RunFolder, "indesignserver.pid");
            using (var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public static void Start()
        {
            var exe = Path.Combine(SiteFixture.RepositoryRoot, "stubs/InDesignServer/bin/Debug/net48/InDesignServer.exe");
            var command = string.Format("nohup mono '{0}' 18383 '{1}' > /dev/null 2>&1 & echo $! > '{2}'", exe, LogFile, Path.Combine(RunFolder, "indesignserver.pid"));
            using (var process = Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 18383))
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
    }
}
