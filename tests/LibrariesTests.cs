/*
 * Libraries: page templates, document templates, scripts and profiles in the add-on's folders,
 * folders of their own, and the media of the global assets with their thumbnails and previews.
 */
using System;
using System.Drawing;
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
    /// In the Site collection, so it never runs in parallel with the other tests that change the
    /// same site.
    /// </summary>
    [Collection("Site")]
    public class LibrariesTests
    {
        /// <summary>
        /// Each test gets a new client with Api.Client's default credentials, the admin's.
        /// </summary>
        private readonly HttpClient _client = Api.Client();

        /// <summary>
        /// The ContentRef of the top template folder with that name. First throws when there is
        /// none, which fails the test.
        /// </summary>
        private string Folder(string name)
        {
            return (string)Api.Json(_client, HttpMethod.Get, "libraries/root/templates")["Content"].First(f => (string)f["Name"] == name)["ContentRef"];
        }

        /// <summary>
        /// The item of that name in a folder, or null when it is absent; the deletion check relies
        /// on that null.
        /// </summary>
        private JToken Item(string folderId, string name)
        {
            return Api.Json(_client, HttpMethod.Get, "libraries/" + folderId + "/templates")["Content"].FirstOrDefault(f => (string)f["Name"] == name);
        }

        /// <summary>
        /// The version number the library keeps for a content. One upload followed by one update
        /// gives 2.
        /// </summary>
        private int Version(string contentId)
        {
            return (int)Api.Json(_client, HttpMethod.Get, "libraries/" + contentId + "/version")["Content"]["Version"];
        }

        /// <summary>
        /// Each kind lands in its own folder, with its own extension, and comes back with its own
        /// ItemType number.
        /// </summary>
        [Theory]
        [InlineData("page", "Page Templates", ".indl", 17)]
        [InlineData("document", "Document Templates", ".indt", 18)]
        [InlineData("script", "Scripts", ".jsx", 19)]
        public void AFileIsUploadedAndReplacedWithANewVersion(string kind, string folder, string extension, int itemType)
        {
            // A GUID-based name keeps the file apart from those of earlier runs. The kind in the
            // route, not the name, decides the folder.
            var name = Guid.NewGuid().ToString("N") + extension;
            // On success, ErrorMessage is null here.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "libraries/templates/" + kind + "/" + name, Encoding.ASCII.GetBytes("one"))["ErrorMessage"]);
            var item = Item(Folder(folder), name);
            var id = (string)item["ContentRef"];

            // The update route takes the ContentRef, not the name, and replaces the file's bytes.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "libraries/templates/" + kind + "/update/" + id, Encoding.ASCII.GetBytes("two"))["ErrorMessage"]);

            Assert.Equal(itemType, (int)item["ItemType"]);
            Assert.Equal(2, Version(id));
            // Reading the item gives the bytes of the latest version.
            Assert.Equal("two", Api.Text(Api.Send(_client, HttpMethod.Get, "libraries/" + id)));
        }

        [Fact]
        public void AProfileIsUploadedIntoItsFolderAndReplaced()
        {
            var folder = Folder("Filter Profiles");
            var name = Guid.NewGuid().ToString("N") + ".ncfp";
            // Unlike the page, document and script uploads, the profile route names the target
            // folder, and the name is sent through Api.Encode.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "libraries/templates/profile/" + folder + "/" + Api.Encode(name), Encoding.ASCII.GetBytes("one"))["ErrorMessage"]);
            var id = (string)Item(folder, name)["ContentRef"];

            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "libraries/templates/profile/update/" + id, Encoding.ASCII.GetBytes("two"))["ErrorMessage"]);

            Assert.Equal(2, Version(id));
            Assert.Equal("two", Api.Text(Api.Send(_client, HttpMethod.Get, "libraries/" + id)));
        }

        [Fact]
        public void AFolderIsCreatedFilledAndDeleted()
        {
            var parent = Folder("Page Templates");
            var name = "Folder " + Guid.NewGuid().ToString("N");
            // A folder is created with a GET that carries the parent id and the encoded name.
            Assert.Null((string)Api.Json(_client, HttpMethod.Get, "libraries/templates/folder/" + parent + "/" + Api.Encode(name))["ErrorMessage"]);
            var folder = (string)Item(parent, name)["ContentRef"];

            // The new folder's ref serves as the target of a page upload, so the file lands inside
            // it.
            Assert.Null((string)Api.Json(_client, HttpMethod.Put, "libraries/templates/page/" + folder + "/" + Api.Encode("inside.indl"), Encoding.ASCII.GetBytes("x"))["ErrorMessage"]);
            Assert.NotNull(Item(folder, "inside.indl"));
            // Deleting a folder that still holds a file succeeds, and afterwards the parent no
            // longer lists it.
            Assert.Null((string)Api.Json(_client, HttpMethod.Delete, "libraries/templates/delete/" + folder)["ErrorMessage"]);

            Assert.Null(Item(parent, name));
        }

        [Fact]
        public void UploadsNeedABodyAndAWellFormedId()
        {
            var page = Folder("Page Templates");
            // An empty body gives this message, even though the id, a folder's, is well formed.
            Assert.Equal("Page template file is null", (string)Api.Json(_client, HttpMethod.Put, "libraries/templates/page/update/" + page, new byte[0])["ErrorMessage"]);
            // Page has no site prefix and no underscore, so the format check refuses it.
            Assert.Equal("Format of content id \"Page\" is incorrect", (string)Api.Json(_client, HttpMethod.Put, "libraries/templates/page/update/Page", Encoding.ASCII.GetBytes("x"))["ErrorMessage"]);
            // DemoSite_6 is the Issues page, which is not a media file.
            Assert.Equal("Type of content \"6\" at site \"DemoSite\" isn't media file", (string)Api.Json(_client, HttpMethod.Get, "libraries/DemoSite_6")["ErrorMessage"]);
        }

        [Fact]
        public void MediaAreListedWithThumbnailsAndPreviews()
        {
            // Single requires exactly one media root, the global assets, whose Images folder holds
            // sample.png.
            var globalAssets = (string)Api.Json(_client, HttpMethod.Get, "libraries/root/mediafolders")["Content"].Single()["ContentRef"];
            var images = (string)Api.Json(_client, HttpMethod.Get, "libraries/" + globalAssets + "/mediafolders")["Content"].First(f => (string)f["Name"] == "Images")["ContentRef"];
            var image = Api.Json(_client, HttpMethod.Get, "libraries/" + images + "/mediafiles")["Content"].First(f => (string)f["Name"] == "sample.png");
            var id = (string)image["ContentRef"];

            // .Result waits for each body stream; both images are read at their stored sizes.
            using (var original = Image.FromStream(Api.Send(_client, HttpMethod.Get, "libraries/" + id).Content.ReadAsStreamAsync().Result))
            using (var thumbnail = Image.FromStream(Api.Send(_client, HttpMethod.Get, "libraries/" + id + "/thumbnail").Content.ReadAsStreamAsync().Result))
            {
                Assert.Equal(new Size(1600, 1200), original.Size);
                // The thumbnail is 48 by 48, although the original is 4:3.
                Assert.Equal(new Size(48, 48), thumbnail.Size);
            }
            var preview = Api.Send(_client, HttpMethod.Get, "libraries/" + id + "/preview").Content.ReadAsByteArrayAsync().Result;
            using (var resized = Image.FromStream(new MemoryStream(preview)))
            {
                // The preview keeps the aspect: 1600 × 0.721875 = 1155, and 1200 × 0.721875 =
                // 866.25, which gives 866.
                Assert.Equal(new Size(1155, 866), resized.Size);
            }
            // Exactly one blob file ending in _1000000.png must exist under the site's blobs,
            // holding the very bytes of the preview. A second request must return those same
            // bytes.
            var cached = Directory.GetFiles(Path.Combine(SiteFixture.RepositoryRoot, "site/App_Data/blobs"), "*_1000000.png", SearchOption.AllDirectories).Single();
            Assert.Equal(preview, File.ReadAllBytes(cached));
            Assert.Equal(preview, Api.Send(_client, HttpMethod.Get, "libraries/" + id + "/preview").Content.ReadAsByteArrayAsync().Result);
        }
    }
}
