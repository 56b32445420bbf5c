/*
 * Creates what the site's CMS database would hold: the languages (en master, sv), the site
 * definition from the settings, the content tree and the first administrator. Content ids are
 * given in this order: 1 root, 2 recycle bin, 3 global assets, 4 content assets, 5 start page,
 * 6 issue list page, 7 Images folder, 8 sample image, 9 the start page's asset folder.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using CyveRo.InDesignIntegration.Models.Pages;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Initialization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Security;
using EPiServer.Web;
using Site.Models;

namespace Site
{
    /// <summary>
    /// Handed to the initialization module as its site-setup step. It seeds the store in a fixed
    /// order: the languages, then the site definition, then the root and its access list. The
    /// system folders come next, then the start page in en and then sv, the issue list, a generated
    /// sample image and the start page's asset folder. The roles and the administrator come last.
    /// The order matters because each parent must exist before its children, and the content ids
    /// follow the order of creation. The site name and URL and the administrator's details come
    /// from appSettings.
    /// </summary>
    public static class SiteSetup
    {
        /// <summary>
        /// These roles are created during setup. The access list below grants rights to these
        /// names, and the administrator is put into WebAdmins and Administrators.
        /// </summary>
        public static readonly string[] Roles = { "WebAdmins", "WebEditors", "Administrators" };

        public static void Run(InitializationEngine engine)
        {
            var settings = ConfigurationManager.AppSettings;
            var languages = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>();
            // Sort indexes 0 and 1 order the languages, with en first.
            languages.Save(new LanguageBranch("en", "English", 0));
            languages.Save(new LanguageBranch("sv", "Svenska", 1));

            var site = SiteDefinition.Current;
            site.Name = settings["SiteName"];
            // new Uri throws if SiteUrl is missing or not an absolute URL, which stops the setup.
            site.SiteUrl = new Uri(settings["SiteUrl"]);

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var root = Create<SysRoot>(repository, ContentReference.EmptyReference, "Root");
            site.RootPage = root;
            // On the root, everyone may read, and editors may read, create, edit, delete and
            // publish. Both admin roles get full access. Replace overwrites any list already
            // stored for the root.
            var acl = new ContentAccessControlList(root);
            acl.AddEntry(new AccessControlEntry(EveryoneRole.RoleName, AccessLevel.Read, SecurityEntityType.Role));
            acl.AddEntry(new AccessControlEntry("WebEditors", AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete | AccessLevel.Publish, SecurityEntityType.Role));
            acl.AddEntry(new AccessControlEntry("WebAdmins", AccessLevel.FullAccess, SecurityEntityType.Role));
            acl.AddEntry(new AccessControlEntry("Administrators", AccessLevel.FullAccess, SecurityEntityType.Role));
            ServiceLocator.Current.GetInstance<IContentSecurityRepository>().Save(root, acl, SecuritySaveType.Replace);

            site.WasteBasket = Create<SysRecycleBin>(repository, root, "Recycle Bin");
            site.GlobalAssetsRoot = Create<ContentFolder>(repository, root, "Global Assets");
            // Site assets and global assets point at the same folder, id 3.
            site.SiteAssetsRoot = site.GlobalAssetsRoot;
            site.ContentAssetsRoot = Create<ContentFolder>(repository, root, "Content Assets");

            var start = repository.GetDefault<SitePage>(root);
            start.Name = "Start";
            start.Heading = "Welcome";
            start.MainBody = new XhtmlString("<p>This is the <strong>start</strong> page.</p>");
            // Passing NoAccess as the required level skips the rights check. The reference is
            // stored without a version, so it names the page rather than this one version.
            site.StartPage = repository.Save(start, SaveAction.Publish, AccessLevel.NoAccess).ToReferenceWithoutVersion();
            // The sv version is cloned from the published en page, given Language sv, and saved
            // again.
            var swedish = (SitePage)repository.Get<SitePage>(site.StartPage).CreateWritableClone();
            swedish.Language = CultureInfo.GetCultureInfo("sv");
            swedish.Name = "Start (sv)";
            swedish.Heading = "Välkommen";
            swedish.MainBody = new XhtmlString("<p>Det här är <strong>startsidan</strong>.</p>");
            repository.Save(swedish, SaveAction.Publish, AccessLevel.NoAccess);

            // A child of the start page, created as id 6.
            Create<IssueListPage>(repository, site.StartPage, "Issues");

            var images = Create<ContentFolder>(repository, site.GlobalAssetsRoot, "Images");
            var image = repository.GetDefault<ImageFile>(images);
            image.Name = "sample.png";
            // CreateBlob gives a new, empty blob in the image's container. The bitmap is written
            // into it before the image is saved, so the saved image points at a blob that already
            // holds data.
            image.BinaryData = ServiceLocator.Current.GetInstance<IBlobFactory>().CreateBlob(image.BinaryDataContainer, ".png");
            using (var bitmap = new Bitmap(1600, 1200))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = image.BinaryData.OpenWrite())
            {
                graphics.Clear(Color.SteelBlue);
                // The gold ellipse is exactly centred on the 1600 by 1200 canvas: 400 + 800 + 400
                // = 1600 across and 300 + 600 + 300 = 1200 down.
                graphics.FillEllipse(Brushes.Gold, 400, 300, 800, 600);
                bitmap.Save(stream, ImageFormat.Png);
            }
            repository.Save(image, SaveAction.Publish, AccessLevel.NoAccess);

            var assetFolder = repository.GetDefault<ContentAssetFolder>(site.ContentAssetsRoot);
            // The folder is named by the start page's guid as 32 hex digits without dashes, and
            // ContentOwnerID ties the folder to that page.
            assetFolder.Name = start.ContentGuid.ToString("N");
            assetFolder.ContentOwnerID = start.ContentGuid;
            repository.Save(assetFolder, SaveAction.Publish, AccessLevel.NoAccess);

            CreateAdministrator(settings["AdminUserName"], settings["AdminPassword"], settings["AdminEmail"]);
        }

        private static ContentReference Create<T>(IContentRepository repository, ContentReference parent, string name) where T : IContent
        {
            var content = repository.GetDefault<T>(parent);
            content.Name = name;
            return repository.Save(content, SaveAction.Publish, AccessLevel.NoAccess).ToReferenceWithoutVersion();
        }

        private static void CreateAdministrator(string userName, string password, string email)
        {
            var roles = ServiceLocator.Current.GetInstance<UIRoleProvider>();
            foreach (var role in Roles)
            {
                roles.CreateRole(role);
            }
            UIUserCreateStatus status;
            System.Collections.Generic.IEnumerable<string> errors;
            // The user is created already approved (the true argument). Any status other than
            // Success throws with the provider's errors, which stops the setup.
            ServiceLocator.Current.GetInstance<UIUserProvider>().CreateUser(userName, password, email, null, null, true, out status, out errors);
            if (status != UIUserCreateStatus.Success)
            {
                throw new ConfigurationErrorsException("The administrator could not be created: " + string.Join(", ", errors));
            }
            // Both roles exist by this point because the loop above creates them.
            roles.AddUserToRoles(userName, new[] { "WebAdmins", "Administrators" });
        }
    }
}
