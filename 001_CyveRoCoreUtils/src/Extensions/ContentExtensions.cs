/*
 * Helpers on content and content references: the current user's access, loading, the asset
 * folder, public and permanent links, and the latest published version.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;

namespace CyveRo.Core.Extensions
{
    public static class ContentExtensions
    {
        /// <summary>
        /// Whether the current user has the access level on the content; actualAccessLevel gets
        /// all the access the user has.
        /// </summary>
        public static bool HasAccessLevel(this IContent content, AccessLevel accessLevel, out AccessLevel actualAccessLevel)
        {
            var securable = content as IContentSecurable;
            actualAccessLevel = securable == null
                ? AccessLevel.FullAccess
                : securable.GetContentSecurityDescriptor().GetAccessLevel(PrincipalInfo.CurrentPrincipal);
            return (actualAccessLevel & accessLevel) == accessLevel;
        }

        public static IContent GetContent(this ContentReference contentLink)
        {
            return ContentReference.IsNullOrEmpty(contentLink) ? null : ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(contentLink);
        }

        /// <summary>
        /// The asset folder of the content, or null when it has none.
        /// </summary>
        public static ContentReference GetContentAsset(this ContentReference contentLink)
        {
            var folder = ServiceLocator.Current.GetInstance<ContentAssetHelper>().GetAssetFolder(contentLink);
            return folder == null ? null : folder.ContentLink.ToReferenceWithoutVersion();
        }

        /// <summary>
        /// The absolute URL of the content on the site.
        /// </summary>
        public static string PublicUrl(this ContentReference contentLink)
        {
            var url = UrlResolver.Current.GetUrl(contentLink);
            return string.IsNullOrEmpty(url) ? string.Empty : UriSupport.AbsoluteUrlBySettings(url);
        }

        /// <summary>
        /// The version id of the published version of the content, 0 when none is published.
        /// </summary>
        public static int GetLastestPublishedVersion(this ContentReference contentLink)
        {
            var published = ServiceLocator.Current.GetInstance<IContentVersionRepository>().LoadPublished(contentLink);
            return published == null ? 0 : published.ContentLink.WorkID;
        }

        /// <summary>
        /// The permanent link of the content with that guid: ~/link/{guid}{extension}.
        /// </summary>
        public static Url GetPermanentLinkUrl(this Guid contentGuid, string extension)
        {
            return new Url(string.Format("~/link/{0:N}{1}", contentGuid, extension));
        }
    }

    public static class ContentSecurityExtensions
    {
        /// <summary>
        /// Same check as the out form, for callers that pass the level by reference.
        /// </summary>
        public static bool HasAccessLevel(this IContent content, AccessLevel accessLevel, ref AccessLevel actualAccessLevel)
        {
            return content.HasAccessLevel(accessLevel, out actualAccessLevel);
        }
    }
}
