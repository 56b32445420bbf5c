/*
 * Stand-in for EPiServer's web layer: the site definition, URLs of content and routing back from
 * a URL to its content, permanent links, and the handler that serves media from their blobs.
 * Media and folders under the global assets root have URLs /globalassets/{folder}/.../{name};
 * pages have /{segment}/.../ below the start page; other content /link/{guid}.aspx.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.Framework.DataAnnotations;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;

namespace EPiServer
{
    public class UrlBuilder
    {
        public UrlBuilder(string url)
        {
            url = url ?? string.Empty;
            var queryStart = url.IndexOf('?');
            Path = queryStart >= 0 ? url.Substring(0, queryStart) : url;
            QueryCollection = HttpUtility.ParseQueryString(queryStart >= 0 ? url.Substring(queryStart + 1) : string.Empty);
            Uri absolute;
            if (Uri.TryCreate(Path, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                Scheme = absolute.Scheme;
                Host = absolute.Host;
                Port = absolute.Port;
                Path = absolute.AbsolutePath;
            }
        }

        public UrlBuilder(Uri url) : this(url.ToString())
        {
        }

        public string Scheme { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public NameValueCollection QueryCollection { get; private set; }

        public override string ToString()
        {
            var query = QueryCollection.Count > 0 ? "?" + QueryCollection : string.Empty;
            return string.IsNullOrEmpty(Host)
                ? Path + query
                : new UriBuilder(Scheme, Host, Port, Path).Uri.GetLeftPart(UriPartial.Path) + query;
        }
    }

    public static class UriSupport
    {
        /// <summary>
        /// The path made absolute with the site's URL.
        /// </summary>
        public static string AbsoluteUrlBySettings(string url)
        {
            return new Uri(Web.SiteDefinition.Current.SiteUrl, Web.Routing.UrlResolver.Root() + (url ?? string.Empty).TrimStart('~', '/')).AbsoluteUri;
        }
    }
}

namespace EPiServer.Core
{
    /// <summary>
    /// Finds the asset folder of a content: the ContentAssetFolder under the content assets root
    /// whose owner is the content.
    /// </summary>
    public class ContentAssetHelper
    {
        public virtual ContentAssetFolder GetAssetFolder(ContentReference contentLink)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var content = repository.Get<IContent>(contentLink);
            if (content == null)
            {
                return null;
            }
            return repository.GetChildren<ContentAssetFolder>(Web.SiteDefinition.Current.ContentAssetsRoot)
                .FirstOrDefault(f => f.ContentOwnerID == content.ContentGuid);
        }
    }
}

namespace EPiServer.Global
{
    public static class UrlRewriteProvider
    {
        /// <summary>
        /// The stand-in's URLs are already in their external form.
        /// </summary>
        public static bool ConvertToExternal(UrlBuilder url, object internalObject, Encoding encoding)
        {
            // The builder is left as it is, and internalObject and encoding are not read.
            // EPiServer rewrites the internal URL into its friendly form here.
            return true;
        }
    }
}

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; } = new SiteDefinition();

        public string Name { get; set; }
        public Uri SiteUrl { get; set; }
        public ContentReference StartPage { get; set; } = ContentReference.EmptyReference;
        public ContentReference RootPage { get; set; } = ContentReference.EmptyReference;
        public ContentReference WasteBasket { get; set; } = ContentReference.EmptyReference;
        public ContentReference GlobalAssetsRoot { get; set; } = ContentReference.EmptyReference;
        public ContentReference SiteAssetsRoot { get; set; } = ContentReference.EmptyReference;
        public ContentReference ContentAssetsRoot { get; set; } = ContentReference.EmptyReference;
    }

    public enum ContextMode
    {
        Undefined,
        Default,
        Edit,
        Preview
    }

    public class VirtualPathArguments
    {
        public ContextMode ContextMode { get; set; }
        public bool ValidateTemplate { get; set; }
        public bool ForceCanonical { get; set; }
    }

    public static class PermanentLinkUtility
    {
        /// <summary>
        /// The guid of a permanent link such as ~/link/{guid}.aspx, or Guid.Empty.
        /// </summary>
        public static Guid GetGuid(string url)
        {
            var path = new UrlBuilder(url).Path;
            var marker = path.IndexOf("link/", StringComparison.OrdinalIgnoreCase);
            if (marker < 0)
            {
                return Guid.Empty;
            }
            var name = path.Substring(marker + "link/".Length);
            var dot = name.IndexOf('.');
            Guid guid;
            return Guid.TryParse(dot >= 0 ? name.Substring(0, dot) : name, out guid) ? guid : Guid.Empty;
        }

        public static ContentReference FindContentReference(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                return ContentReference.EmptyReference;
            }
            var content = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(guid);
            return content == null ? ContentReference.EmptyReference : content.ContentLink.ToReferenceWithoutVersion();
        }
    }

    /// <summary>
    /// Finds the media class that stands for a file extension, from the [MediaDescriptor]s.
    /// </summary>
    public class ContentMediaResolver
    {
        public virtual Type GetFirstMatching(string extension)
        {
            var wanted = (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
            var contentTypes = ServiceLocator.Current.GetInstance<EPiServer.DataAbstraction.IContentTypeRepository>().List();
            return contentTypes.Select(t => t.ModelType)
                .FirstOrDefault(t => typeof(MediaData).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(MediaDescriptorAttribute), false).Cast<MediaDescriptorAttribute>().Any(d => d.Extensions.Contains(wanted)));
        }
    }

    /// <summary>
    /// The stand-in CMS's own initialization module: the content services and the media route.
    /// </summary>
    [EPiServer.Framework.InitializableModule]
    public class InitializationModule : EPiServer.Framework.IInitializableModule
    {
        /// <summary>
        /// The host's part: creates the site's languages, site definition and content, as the CMS
        /// database would hold them before the other modules start.
        /// </summary>
        public static Action<EPiServer.Framework.Initialization.InitializationEngine> SiteSetup { get; set; }

        public void Initialize(EPiServer.Framework.Initialization.InitializationEngine context)
        {
            var container = (ServiceContainer)ServiceLocator.Current;
            container.Register(typeof(IContentRepository), () => DataFactory.Instance);
            container.Register(typeof(IContentLoader), () => DataFactory.Instance);
            container.Register(typeof(IContentVersionRepository), () => DataFactory.Instance);
            container.Register(typeof(EPiServer.Security.IContentSecurityRepository), () => DataFactory.Instance);
            container.Register(typeof(DataFactory), () => DataFactory.Instance);
            var contentTypes = new EPiServer.DataAbstraction.ContentTypeRepository();
            container.Register(typeof(EPiServer.DataAbstraction.IContentTypeRepository), () => contentTypes);
            container.Register(typeof(EPiServer.DataAbstraction.IPropertyDefinitionRepository), () => contentTypes);
            container.Register(typeof(EPiServer.DataAbstraction.ILanguageBranchRepository), () => new EPiServer.DataAbstraction.LanguageBranchRepository());
            var blobFactory = new EPiServer.Framework.Blobs.BlobFactory();
            container.Register(typeof(EPiServer.Framework.Blobs.IBlobFactory), () => blobFactory);
            container.Register(typeof(EPiServer.Framework.Blobs.BlobFactory), () => blobFactory);
            container.Register(typeof(UrlResolver), () => new UrlResolver());
            container.Register(typeof(IContentRouteHelper), () => new ContentRouteHelper(), false);
            container.Register(typeof(EPiServer.Shell.Security.UIUserProvider), () => new EPiServer.Shell.Security.UIUserProvider());
            container.Register(typeof(EPiServer.Shell.Security.UIRoleProvider), () => new EPiServer.Shell.Security.UIRoleProvider());
            container.Register(typeof(EPiServer.Framework.Localization.LocalizationService), () => new EPiServer.Framework.Localization.FallbackLocalizationService());
            container.Register(typeof(EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorRegistry), () => new EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorRegistry(context.Assemblies));

            if (context.HostType == EPiServer.Framework.Initialization.HostType.WebApplication)
            {
                RouteTable.Routes.Add("EPiServerMedia", new MediaRoute());
                EPiServer.Shell.Services.Rest.RestStoreRegistry.MapRoutes(RouteTable.Routes, context.Assemblies);
            }
            if (SiteSetup != null)
            {
                SiteSetup(context);
            }
        }

        public void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context)
        {
        }

        public void Preload(string[] parameters)
        {
        }
    }

    /// <summary>
    /// Routes globalassets/... to the media handler; it makes no URLs for other routes' values.
    /// </summary>
    public class MediaRoute : Route
    {
        public MediaRoute() : base("globalassets/{*path}", new MediaRouteHandler())
        {
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }

    /// <summary>
    /// Serves the blob of the media that the request's URL routes to.
    /// </summary>
    public class MediaRouteHandler : IRouteHandler, IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }

        public void ProcessRequest(HttpContext context)
        {
            var media = ServiceLocator.Current.GetInstance<IContentRouteHelper>().Content as MediaData;
            if (media == null || media.BinaryData == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            // Only the content type and the bytes are written, without the caching headers or
            // conditional replies that EPiServer's blob handler sends.
            context.Response.ContentType = media.MimeType;
            using (var stream = media.BinaryData.OpenRead())
            {
                stream.CopyTo(context.Response.OutputStream);
            }
        }
    }
}

namespace EPiServer.Web.Routing
{
    using EPiServer.Web;

    public class UrlResolver
    {
        public static UrlResolver Current
        {
            get { return ServiceLocator.Current.GetInstance<UrlResolver>(); }
        }

        public virtual string GetUrl(ContentReference contentLink)
        {
            return GetUrl(contentLink, null, null);
        }

        public virtual string GetUrl(ContentReference contentLink, string language)
        {
            return GetUrl(contentLink, language, null);
        }

        public virtual string GetUrl(ContentReference contentLink, string language, VirtualPathArguments virtualPathArguments)
        {
            // The language and virtualPathArguments are not used, so every language and context
            // mode gets the same URL. EPiServer takes them into the URL, for example as a language
            // segment or an edit-mode path.
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var content = repository.Get<IContent>(contentLink);
            if (content == null)
            {
                return null;
            }
            var segments = new List<string>();
            var current = content;
            while (current != null)
            {
                var site = SiteDefinition.Current;
                if (current.ContentLink.CompareToIgnoreWorkID(site.GlobalAssetsRoot))
                {
                    return Root() + "globalassets/" + Join(segments, content is MediaData);
                }
                if (current.ContentLink.CompareToIgnoreWorkID(site.StartPage))
                {
                    return Root() + Join(segments, true);
                }
                segments.Insert(0, current is PageData ? Segment(current.Name) : Uri.EscapeDataString(current.Name ?? string.Empty));
                current = repository.Get<IContent>(current.ParentLink);
            }
            return Root() + "link/" + content.ContentGuid.ToString("N") + ".aspx";
        }

        /// <summary>
        /// The content that a URL made by GetUrl stands for, or null.
        /// </summary>
        public virtual IContent Route(UrlBuilder url)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var path = url.Path ?? string.Empty;
            var root = Root();
            if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(root.Length);
            }
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            if (segments.Count == 2 && segments[0].Equals("link", StringComparison.OrdinalIgnoreCase))
            {
                return repository.Get<IContent>(PermanentLinkUtility.FindContentReference(PermanentLinkUtility.GetGuid(path)));
            }
            ContentReference current = SiteDefinition.Current.StartPage;
            if (segments.Count > 0 && segments[0].Equals("globalassets", StringComparison.OrdinalIgnoreCase))
            {
                current = SiteDefinition.Current.GlobalAssetsRoot;
                segments.RemoveAt(0);
            }
            foreach (var segment in segments)
            {
                var child = repository.GetChildren<IContent>(current)
                    .FirstOrDefault(c => string.Equals(c is PageData ? Segment(c.Name) : c.Name, segment, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    return null;
                }
                current = child.ContentLink;
            }
            return repository.Get<IContent>(current);
        }

        /// <summary>
        /// The virtual path of the application, ending with a slash; outside a request (where
        /// System.Web's runtime would take over the configuration), the root.
        /// </summary>
        internal static string Root()
        {
            return HttpContext.Current == null ? "/" : VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath);
        }

        private static string Join(List<string> segments, bool isFile)
        {
            var path = string.Join("/", segments);
            return isFile || path.Length == 0 ? path : path + "/";
        }

        private static string Segment(string name)
        {
            return Uri.EscapeDataString((name ?? string.Empty).Trim().ToLowerInvariant().Replace(' ', '-'));
        }
    }

    public interface IContentRouteHelper
    {
        IContent Content { get; }
        ContentReference ContentLink { get; }
    }

    /// <summary>
    /// The content routed for the current request: the one its URL stands for.
    /// </summary>
    public class ContentRouteHelper : IContentRouteHelper
    {
        public IContent Content
        {
            get
            {
                var context = HttpContext.Current;
                // Each read routes the request path again through UrlResolver.Route, instead of
                // taking the content that routing stored for the request as EPiServer does, so two
                // reads can differ if the content changes in between.
                return context == null ? null : UrlResolver.Current.Route(new UrlBuilder(context.Request.Path));
            }
        }

        public ContentReference ContentLink
        {
            get
            {
                var content = Content;
                return content == null ? ContentReference.EmptyReference : content.ContentLink;
            }
        }
    }
}
