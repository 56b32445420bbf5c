/*
 * Layout-server scripts: the script choice of a template file, the runs that publishing a page
 * starts (naming-card and catalogue paths), and the scheduled job with its parameter controls. The
 * layout-server stand-in logs every call with the arguments it got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Tests.Support;
using Xunit;

namespace Tests
{
    [Collection("Site")]
    public class ScriptsTests
    {
        /// <summary>
        /// The start shared by every logged master-script call: the script path and the fixed user
        /// argument. The call-specific arguments follow it.
        /// </summary>
        private const string MasterScript = "Scripts:Application:PELSALIA:PELSALIA_ScriptMaster.jsx [javascript] argAuthUserName=InDesignUserServer; ";

        /// <summary>
        /// The client calls the API routes. The session is a signed-in browser session for the edit
        /// and job pages.
        /// </summary>
        private readonly HttpClient _client = Api.Client();
        private readonly WebSession _session = WebSession.SignedIn();

        /// <summary>
        /// Uploads a script and a document template, chooses the script for the template on its
        /// edit page; gives the template's entry of the template info.
        /// </summary>
        private JToken TemplateWithScript()
        {
            // A GUID name keeps this test's uploads unique, so the lookups by name below find only
            // them.
            var name = Guid.NewGuid().ToString("N");
            Api.Send(_client, HttpMethod.Put, "libraries/templates/script/" + name + ".jsx", Encoding.ASCII.GetBytes("// script"));
            Api.Send(_client, HttpMethod.Put, "libraries/templates/document/" + name + ".indt", Encoding.ASCII.GetBytes("template"));
            // The info is read once here for the content id, and again at the end so the returned
            // entry includes the chosen script.
            var template = TemplateInfo().First(t => (string)t["Name"] == name + ".indt");
            // The edit page has to be loaded before Options can read its select list.
            _session.Get("site/edit?id=" + template["ContentId"]);
            // Options are (value, shown text) pairs. The uploaded script is shown with a "---"
            // prefix, and its value is what the form posts.
            var script = _session.Options("field_RunningScriptNameFromInDesignServer").First(o => o.Item2 == "---" + name + ".jsx").Item1;
            Screens.Publish(_session, (int)template["ContentId"], new Dictionary<string, string>
            {
                { "RunningScriptNameFromInDesignDesktop", script },
                { "RunningScriptNameFromInDesignServer", script }
            });
            return TemplateInfo().First(t => (string)t["Name"] == name + ".indt");
        }

        private JArray TemplateInfo()
        {
            // Fetched without credentials, so the template info route answers anonymous callers.
            return JArray.Parse(Api.Text(Api.Send(Api.Client(null), HttpMethod.Get, "template/info")));
        }

        [Fact]
        public void TheScriptChoiceListsTheUploadedScriptsAndTheTemplateInfoShowsTheChosenOne()
        {
            var template = TemplateWithScript();

            // The Scripts folder itself is also listed as an option, with its own value.
            Assert.Contains(_session.Options("field_RunningScriptNameFromInDesignServer"), o => o.Item2 == "Scripts" && o.Item1 == "#.#.Scripts#.#.");
            Assert.Equal("DemoSite", (string)template["SiteId"]);
            Assert.True((bool)template["IsTemplate"]);
            Assert.Equal("---", (string)template["Separated"]);
            Assert.Equal(template["Name"].ToString().Replace(".indt", ".jsx"), (string)template["ScriptName"]);
            Assert.EndsWith("/globalassets/InDesign%20Cloud/Scripts/" + template["ScriptName"], (string)template["ScriptUrl"]);
            // The first info entry is the document templates folder itself, ahead of the files.
            Assert.Equal("Document Templates", (string)TemplateInfo().First()["Name"]);
        }

        [Fact]
        public void PublishingAPageRunsTheMasterScriptForItsTemplates()
        {
            var template = TemplateWithScript();
            // Only the path of the public URL is posted as the page's Template field.
            var templateUrl = new Uri((string)template["PublicUrl"]).AbsolutePath;
            var scriptArguments = "argScriptId=DemoSite_" + template["ScriptId"] + "; argScriptName=" + template["ScriptName"] + "; argScriptUrl=" + template["ScriptUrl"] + "; ";

            // The log length is recorded here so that CallsSince returns only the calls this
            // publish starts.
            var log = LayoutServer.LogLength;
            Screens.Publish(_session, 5, new Dictionary<string, string> { { "Template", templateUrl }, { "NamingCard", "/globalassets/Images/sample.png" }, { "PELSALIATemplate", "" }, { "catalogueUrl", "" } });
            Assert.Contains(MasterScript + scriptArguments + "argTemplateContentID=DemoSite_" + template["ContentId"] + "; argTemplateUrl=" + templateUrl + "; argContentID=DemoSite_5; argPrintFileId=DemoSite_8", LayoutServer.CallsSince(log));

            // The catalogue value is the seven template-info fields joined with '|', the same
            // shape the scheduled job accepts.
            var catalogue = string.Join("|", new[] { "SiteId", "ContentId", "Name", "PublicUrl", "ScriptId", "ScriptName", "ScriptUrl" }.Select(p => (string)template[p]));
            log = LayoutServer.LogLength;
            Screens.Publish(_session, 5, new Dictionary<string, string> { { "Template", "" }, { "NamingCard", "" }, { "PELSALIATemplate", catalogue }, { "catalogueUrl", "/globalassets/Images/sample.png" } });
            // On the catalogue path, the template URL argument is the full public URL, not only
            // its path.
            Assert.Contains(MasterScript + scriptArguments + "argTemplateContentID=DemoSite_" + template["ContentId"] + "; argTemplateUrl=" + template["PublicUrl"] + "; argContentID=DemoSite_5; argPrintFileId=DemoSite_8", LayoutServer.CallsSince(log));

            log = LayoutServer.LogLength;
            // With both catalogue fields empty and the other fields left out of the form,
            // publishing starts no script.
            Screens.Publish(_session, 5, new Dictionary<string, string> { { "PELSALIATemplate", "" }, { "catalogueUrl", "" } });
            Assert.Equal("", LayoutServer.CallsSince(log));
        }

        /// <summary>
        /// Loads the jobs page first, then gives the URL of the scheduled job's own page, with the
        /// type name escaped as a query value.
        /// </summary>
        private string Job()
        {
            _session.Get("site/jobs");
            return "site/jobs?job=" + Uri.EscapeDataString("CyveRo.InDesignIntegration.InDesignServerScripts.Schedule.DoScriptScheduleJobOnCMS");
        }

        /// <summary>
        /// Every post to the job page carries the print and project folder choices, looked up by
        /// their shown names in the page the session holds.
        /// </summary>
        private Dictionary<string, string> Folders()
        {
            return new Dictionary<string, string>
            {
                { "ddlPrintFolder", _session.Options("ddlPrintFolder").First(o => o.Item2 == "Prints").Item1 },
                { "ddlProjectFolder", _session.Options("ddlProjectFolder").First(o => o.Item2 == "Documents").Item1 }
            };
        }

        /// <summary>
        /// Posts with the start button and returns the text of the job message span, matched across
        /// line breaks.
        /// </summary>
        private string Start(string job)
        {
            var form = Folders();
            form["startJob"] = "Start";
            _session.Post(job, form);
            return System.Text.RegularExpressions.Regex.Match(_session.Html, "<span id=\"jobMessage\">(.*?)</span>", System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void TheScheduledJobRunsEachChosenTemplateAndReportsAFailingServer()
        {
            // Each template is chosen in the dropdown by a postback through __EVENTTARGET, then
            // added to the list with the add button.
            var templates = new[] { TemplateWithScript(), TemplateWithScript() };
            var job = Job();
            _session.Get(job);
            foreach (var template in templates)
            {
                var option = _session.Options("ddlTemplates").First(o => o.Item2 == "---" + template["Name"]).Item1;
                var form = Folders();
                form["__EVENTTARGET"] = "ddlTemplates";
                form["ddlTemplates"] = option;
                _session.Post(job, form);
                // The event target is removed so the second post counts as the button click rather
                // than another dropdown change.
                form.Remove("__EVENTTARGET");
                form["btnAddMoreTemplate"] = "Add more templates";
                _session.Post(job, form);
            }
            var chosen = _session.Options("lbSelectedTemplates");
            // The list can already hold templates from earlier runs, so only the last two entries
            // are compared, in the order they were added.
            Assert.Equal(templates.Select(t => "---" + t["Name"]), chosen.Skip(chosen.Count - 2).Select(o => o.Item2));
            var save = Folders();
            save["saveValues"] = "Save values";
            // Saving and then reloading the page keeps the chosen list for the start below.
            _session.Post(job, save);
            _session.Get(job);

            var log = LayoutServer.LogLength;
            var message = Start(job);

            var calls = LayoutServer.CallsSince(log);
            foreach (var template in templates)
            {
                Assert.Contains("argTemplateContentID=DemoSite_" + template["ContentId"] + "; argTemplateUrl=" + template["PublicUrl"] + "; argPrintParentFolderId=DemoSite_", calls);
            }
            // There is one non-empty log line for each template in the list, including any from
            // earlier runs.
            Assert.Equal(chosen.Count, calls.Split('\n').Count(line => line.Length > 0));
            Assert.StartsWith("Run template in InDesign Server is done \\n(Scripts:Application:PELSALIA:", message);

            // Stopping the layout server makes the next run fail. The finally block restarts it so
            // later tests in the collection still have it.
            LayoutServer.Stop();
            try
            {
                Assert.StartsWith("The job failed: Run template in InDesign Server failed \nError: Indesign Server run unexpectedly. ", Start(job));
            }
            finally
            {
                LayoutServer.Start();
            }
        }
    }
}
