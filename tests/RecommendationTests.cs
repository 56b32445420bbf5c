/*
 * GenerateRecommendationDocument, the call that site code makes: in an ASP.NET application domain
 * of this process (a site folder with App.config as its Web.config and the test's output as bin),
 * with the stand-in CMS holding a template and a script, and a layout-server stand-in of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web.Hosting;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Utils;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Initialization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own layout server on port 18384, its own log file and a new ASP.NET
    /// application domain, and Dispose tears all of them down.
    /// </summary>
    public class RecommendationTests : IDisposable
    {
        /// <summary>
        /// Runs in the application domain: a site with the template (content 2) and the script
        /// (content 3) of the configuration.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            public Host()
            {
                new InitializationEngine(new[] { typeof(ContentData).Assembly }, HostType.TestFramework).Initialize();
                SiteDefinition.Current = new SiteDefinition { Name = "Shop", SiteUrl = new Uri("http://shop.example/") };
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                var folder = repository.GetDefault<ContentFolder>(ContentReference.EmptyReference);
                folder.Name = "Global Assets";
                // The saved folder's reference becomes the global-assets root, so the two files
                // saved next are placed under it.
                SiteDefinition.Current.GlobalAssetsRoot = repository.Save(folder, SaveAction.Publish, AccessLevel.NoAccess);
                foreach (var file in new IContent[] { repository.GetDefault<IdTemplateFile>(SiteDefinition.Current.GlobalAssetsRoot), repository.GetDefault<IdScriptFile>(SiteDefinition.Current.GlobalAssetsRoot) })
                {
                    // The loop runs once for each file type and gives the template and the script
                    // their names.
                    file.Name = file is IdTemplateFile ? "Carousel.indt" : "Carousel.jsx";
                    repository.Save(file, SaveAction.Publish, AccessLevel.NoAccess);
                }
            }

            /// <summary>
            /// Called from the test domain through the MarshalByRefObject proxy, so the site code
            /// runs inside the hosted domain with the content saved in the constructor.
            /// </summary>
            public void Generate(string[] codes, int trackingType, string outputFileName)
            {
                InDesignServerScriptUtils.GenerateRecommendationDocument(new List<string>(codes), trackingType, outputFileName);
            }
        }

        /// <summary>
        /// A temp file receives the layout server's call log. The same name with ".pid" added holds
        /// that server's process id.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();
        private readonly string _site;
        private readonly Host _host;

        public RecommendationTests()
        {
            LayoutServer.Start(18384, _log, _log + ".pid");
            // A random folder under the temp path becomes the hosted application's physical path.
            _site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_site);
            // The test assembly's config is copied in as Web.config so that the hosted domain
            // reads the same settings.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.dll.config"), Path.Combine(_site, "Web.config"));
            // The ln call, which needs a Unix-like host, links the test output as the site's bin
            // folder, where ASP.NET hosting loads the Host type's assembly from.
            using (var link = Process.Start(new ProcessStartInfo("ln", "-s \"" + AppDomain.CurrentDomain.BaseDirectory + "\" \"" + Path.Combine(_site, "bin") + "\"") { UseShellExecute = false }))
            {
                link.WaitForExit();
            }
            // Creates the domain and returns a proxy to a Host constructed inside it, so the
            // content is seeded before any test runs.
            _host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", _site);
        }

        public void Dispose()
        {
            LayoutServer.Stop(_log + ".pid");
            File.Delete(_log);
            File.Delete(_log + ".pid");
            // The bin link is deleted on its own before the site folder is deleted recursively.
            File.Delete(Path.Combine(_site, "bin"));
            Directory.Delete(_site, true);
        }

        /// <summary>
        /// Polls every 100 ms until the log has any bytes, up to waitSeconds times ten tries, then
        /// returns the whole log. For example, 2 seconds allows at most 20 polls. An empty result
        /// means no call arrived.
        /// </summary>
        private string Calls(int waitSeconds)
        {
            for (var i = 0; i < waitSeconds * 10 && new FileInfo(_log).Length == 0; i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(_log);
        }

        [Fact]
        public void TheMasterScriptRunsWithTheTenArgumentsAndNotWithoutConfiguredIds()
        {
            // With no codes the call must not reach the layout server, and two seconds of an empty
            // log confirms that.
            _host.Generate(new string[0], 1, "skipped.pdf");
            Assert.Equal("", Calls(2));

            _host.Generate(new[] { "101", "102" }, 0, "carousel.pdf");

            // The ten arguments: content ids get the site prefix and are joined with ';'. The
            // template and script ids and URLs come from the content saved in Host.
            Assert.Contains("RunScript Scripts:Application:PELSALIA:PELSALIA_ScriptMaster.jsx [javascript] argSiteID=Shop; argAuthUserName=admin@example.com; "
                + "argTemplateContentID=Shop_2; argTemplateUrl=http://shop.example/globalassets/Carousel.indt; "
                + "argScriptId=Shop_3; argScriptUrl=http://shop.example/globalassets/Carousel.jsx; "
                + "argPrintParentFolderId=Shop_10; argDocumentParentFolderId=Shop_11; argContentID=Shop_101;Shop_102; argFileOutName=carousel.pdf", Calls(10));
        }
    }
}
