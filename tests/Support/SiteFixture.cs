/*
 * Runs the example site (nginx + fastcgi-mono-server4 with its stand-ins, through serve.sh) for the
 * tests that use it, unless it already answers; the site keeps its content for the whole run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Xunit;

namespace Tests.Support
{
    public class SiteFixture : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:8080/";

        /// <summary>
        /// True only when this fixture started the site itself, so Dispose stops only a site it
        /// launched and leaves an already running one alone.
        /// </summary>
        private readonly bool _started;

        public SiteFixture()
        {
            if (IsUp())
            {
                return;
            }
            Serve("start");
            // A second check after serve.sh returns; if the site still does not answer, whatever
            // serve.sh started is stopped before the exception.
            if (!IsUp())
            {
                Serve("stop");
                throw new InvalidOperationException("The site did not start; see .run/fcgi.log");
            }
            _started = true;
        }

        public static string RepositoryRoot
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Climbs from the test binary folder to the nearest ancestor holding BackEnd.sln,
                // where serve.sh is run.
                while (!File.Exists(Path.Combine(directory.FullName, "BackEnd.sln")))
                {
                    directory = directory.Parent;
                }
                return directory.FullName;
            }
        }

        public void Dispose()
        {
            if (_started)
            {
                Serve("stop");
            }
        }

        private static bool IsUp()
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
            {
                try
                {
                    // Up means the login page answers with a success status within 60 seconds;
                    // .Result wraps refused connections and timeouts in AggregateException,
                    // counted as down.
                    return client.GetAsync(BaseUrl + "site/login").Result.IsSuccessStatusCode;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        private static void Serve(string command)
        {
            var start = new ProcessStartInfo("bash", "serve.sh " + command)
            {
                WorkingDirectory = RepositoryRoot,
                UseShellExecute = false
            };
            start.EnvironmentVariables["SKIP_BUILD"] = "1";
            using (var process = Process.Start(start))
            {
                // Waits for serve.sh to exit, so the constructor's IsUp check follows a finished
                // start.
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Test classes in the "Site" collection share one SiteFixture for the whole run.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
