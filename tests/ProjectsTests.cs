/*
 * Projects: issues and their documents under the issue list page, document and print files in the
 * add-on's folders, and the template info.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shared "Site" collection makes xUnit run these tests one after another against the same
    /// running site, not in parallel.
    /// </summary>
    [Collection("Site")]
    public class ProjectsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own client with the
        /// default hex-encoded admin credentials.
        /// </summary>
        private readonly HttpClient _client = Api.Client();

        /// <summary>
        /// Appends the first 8 hex characters of a new GUID so that repeated runs against the same
        /// site never collide on names. For example, "Issue" becomes something like "Issue
        /// 3f2a9c1b".
        /// </summary>
        private static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Looks up an issue in the project list by its combined id. First throws when the issue is
        /// not listed, which fails the test.
        /// </summary>
        private JToken Project(string issueId)
        {
            return Api.Json(_client, HttpMethod.Get, "projects")["Content"]["Projects"].First(p => (string)p["ContentRef"] == issueId);
        }

        [Fact]
        public void AnIssueGetsADocumentWhoseFileIsSavedAndServed()
        {
            // The body is the bare name, which is serialized as a JSON string, and the answer's
            // Content holds the new issue's combined id.
            var issueId = (string)Api.Json(_client, HttpMethod.Post, "projects/issues", Unique("Issue"))["Content"];
            Assert.Null((string)Api.Json(_client, HttpMethod.Post, "projects/issues/documents", new { ParentIssueId = issueId, DocumentName = "Chapter" })["ErrorMessage"]);
            // Single also checks that the new issue holds exactly one sub-module, the document
            // just added.
            var documentId = (string)Project(issueId)["SubModules"].Single()["ContentRef"];

            // The raw bytes are stored under the file name given in the path, and the answer's
            // Content is the URL the file is served from.
            var url = (string)Api.Json(_client, HttpMethod.Put, "projects/issues/documents/" + documentId + "/chapter.indd", Encoding.ASCII.GetBytes("INDD v1"))["Content"];

            // A new client with no Authorization header fetches the URL, so the file is served
            // without Basic credentials.
            Assert.Equal("INDD v1", new HttpClient().GetStringAsync(url).Result);
            var document = Project(issueId)["SubModules"].Single();
            Assert.Equal(url, (string)document["DownloadLinkUrl"]);
            // The document's file content id carries the site prefix, in the same combined form as
            // the other ids.
            Assert.StartsWith("DemoSite_", (string)document["DownloadFileContentId"]);
        }

        /// <summary>
        /// Each row posts a raw JSON body and expects an exact message: an empty issue name, a
        /// numeric issue id the site doesn't hold, and an issue id whose content part is not a
        /// number.
        /// </summary>
        [Theory]
        [InlineData("projects/issues", "\"\"", "Issue name is empty")]
        [InlineData("projects/issues/documents", "{\"ParentIssueId\":\"DemoSite_999\",\"DocumentName\":\"x\"}", "The site \"DemoSite\" hasn't content \"999\"")]
        [InlineData("projects/issues/documents", "{\"ParentIssueId\":\"DemoSite_x\",\"DocumentName\":\"x\"}", "Format of content id \"DemoSite_x\" is incorrect")]
        public void IssuesAndDocumentsNeedANameAndAKnownIssue(string path, string body, string message)
        {
            // Posts through the client directly so the body goes out exactly as written, instead
            // of being serialized again by Api.Send.
            var response = _client.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            Assert.Equal(message, (string)JObject.Parse(Api.Text(response))["ErrorMessage"]);
        }

        [Fact]
        public void ADocumentFileIsCreatedInAFolderAndUpdated()
        {
            // The folder route answers a bare JSON array. Its first entry's numeric ContentId gets
            // the site prefix to form a folder id.
            var folder = JArray.Parse(Api.Text(Api.Send(_client, HttpMethod.Get, "projects/folder/project")));
            var folderId = "DemoSite_" + (string)folder[0]["ContentId"];
            var name = Unique("Spread") + ".indd";

            // The file name travels in the path as hex with Api.Encode, the same encoding the
            // add-on decodes for names.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "projects/document/" + folderId + "/" + Api.Encode(name), Encoding.ASCII.GetBytes("v1"))["ErrorMessage"]);
            // Finds the new file by name in the folder's listing to get the combined id that the
            // update route takes.
            var fileId = (string)Api.Json(_client, HttpMethod.Get, "libraries/" + folderId + "/projects")["Content"].First(f => (string)f["Name"] == name)["ContentRef"];
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "projects/document/update/" + fileId, Encoding.ASCII.GetBytes("v2"))["ErrorMessage"]);

            // Reading the file back shows that the update replaced "v1" with "v2" under the same
            // id.
            Assert.Equal("v2", Api.Text(Api.Send(_client, HttpMethod.Get, "libraries/" + fileId)));
            // An empty body for the existing name is refused with this message rather than written
            // over the file.
            Assert.Equal("Document file is null", (string)Api.Json(_client, HttpMethod.Put, "projects/document/" + folderId + "/" + Api.Encode(name), new byte[0])["ErrorMessage"]);
        }

        [Fact]
        public void APrintFileGetsItsFlipBook()
        {
            var folders = JArray.Parse(Api.Text(Api.Send(_client, HttpMethod.Get, "projects/folder/print")));
            var folderId = "DemoSite_" + (string)folders[0]["ContentId"];
            var name = Unique("Book") + ".pdf";

            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "projects/print/" + folderId + "/" + Api.Encode(name), Encoding.ASCII.GetBytes("%PDF-1.4"))["ErrorMessage"]);
            var print = Api.Json(_client, HttpMethod.Get, "libraries/" + folderId + "/projects")["Content"].First(f => (string)f["Name"] == name);
            // The flip book folder on disk is named after the numeric part of the print's combined
            // id. For example, "DemoSite_57" gives "site/ProcessedPrint/57".
            var flipBook = Path.Combine(SiteFixture.RepositoryRoot, "site/ProcessedPrint", ((string)print["ContentRef"]).Split('_')[1]);

            Assert.Equal(13, (int)print["ItemType"]);
            Assert.True(File.Exists(Path.Combine(flipBook, "index.html")));
            Assert.True(File.Exists(Path.Combine(flipBook, "files/thumb/1.jpg")));
            // The update keeps the same id, and the read-back below shows the new bytes.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "projects/print/update/" + print["ContentRef"], Encoding.ASCII.GetBytes("%PDF-1.5"))["ErrorMessage"]);
            Assert.Equal("%PDF-1.5", Api.Text(Api.Send(_client, HttpMethod.Get, "libraries/" + print["ContentRef"])));

            // a name with a folder part: the PDF is kept in the print's own folder
            var inFolder = "2026/" + name;
            // The answer is not checked here. If the upload failed, the First lookup below throws.
            Api.Send(_client, HttpMethod.Put, "projects/print/" + folderId + "/" + Api.Encode(inFolder), Encoding.ASCII.GetBytes("%PDF-1.4"));
            var printInFolder = Api.Json(_client, HttpMethod.Get, "libraries/" + folderId + "/projects")["Content"].First(f => (string)f["Name"] == inFolder);
            var flipBookInFolder = Path.Combine(SiteFixture.RepositoryRoot, "site/ProcessedPrint", ((string)printInFolder["ContentRef"]).Split('_')[1]);
            // The PDF is found in the flip book folder under its bare name, without the folder
            // part of the upload name.
            Assert.True(File.Exists(Path.Combine(flipBookInFolder, name)));
            Assert.True(File.Exists(Path.Combine(flipBookInFolder, "index.html")));
        }
    }
}
