/*
 * Stand-in for EPiServer's content model: content data with a Property collection that is a live
 * view on the typed (virtual) properties of the content class, so both always agree; pages,
 * blocks, media, images and folders; rich text, links and content areas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;

namespace EPiServer.Core
{
    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        int ContentTypeID { get; set; }
        bool IsDeleted { get; set; }
    }

    public interface IReadOnly
    {
        bool IsReadOnly { get; }
        void MakeReadOnly();
        object CreateWritableClone();
    }

    public interface ILocalizable
    {
        CultureInfo Language { get; set; }
        CultureInfo MasterLanguage { get; set; }
        IEnumerable<CultureInfo> ExistingLanguages { get; set; }
    }

    public interface IChangeTrackable
    {
        DateTime Created { get; set; }
        string CreatedBy { get; set; }
        DateTime Changed { get; set; }
        string ChangedBy { get; set; }
        DateTime Saved { get; set; }
    }

    public enum VersionStatus
    {
        NotCreated,
        Rejected,
        CheckedOut,
        CheckedIn,
        Published,
        PreviouslyPublished,
        DelayedPublish,
        AwaitingApproval
    }

    public interface IVersionable
    {
        VersionStatus Status { get; set; }
        DateTime? StartPublish { get; set; }
        DateTime? StopPublish { get; set; }
        bool IsPendingPublish { get; set; }
    }

    public interface IContentSecurable
    {
        IContentSecurityDescriptor GetContentSecurityDescriptor();
    }

    /// <summary>
    /// Base of all content. The metadata lives in plain members; the typed properties of a content
    /// class are reached through Property and the indexer.
    /// </summary>
    public abstract class ContentData : IContent, IReadOnly, ILocalizable, IChangeTrackable, IVersionable, IContentSecurable
    {
        [NonSerialized]
        private PropertyDataCollection _property;

        protected ContentData()
        {
            ContentLink = ContentReference.EmptyReference;
            ParentLink = ContentReference.EmptyReference;
            ExistingLanguages = new List<CultureInfo>();
        }

        public virtual string Name { get; set; }
        public virtual ContentReference ContentLink { get; set; }
        public virtual ContentReference ParentLink { get; set; }
        public virtual Guid ContentGuid { get; set; }
        public virtual int ContentTypeID { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual CultureInfo Language { get; set; }
        public virtual CultureInfo MasterLanguage { get; set; }
        public virtual IEnumerable<CultureInfo> ExistingLanguages { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual string CreatedBy { get; set; }
        public virtual DateTime Changed { get; set; }
        public virtual string ChangedBy { get; set; }
        public virtual DateTime Saved { get; set; }
        public virtual VersionStatus Status { get; set; }
        public virtual DateTime? StartPublish { get; set; }
        public virtual DateTime? StopPublish { get; set; }
        public virtual bool IsPendingPublish { get; set; }
        public bool IsReadOnly { get; private set; }

        public PropertyDataCollection Property
        {
            get { return _property ?? (_property = PropertyDataCollection.For(this)); }
        }

        public object this[string index]
        {
            get
            {
                var property = Property[index];
                return property == null ? null : property.Value;
            }
            set
            {
                var property = Property[index];
                if (property == null)
                {
                    throw new ArgumentException("No property named " + index, "index");
                }
                property.Value = value;
            }
        }

        /// <summary>
        /// MakeReadOnly only sets the flag, and ContentData's own setters never check it, so
        /// read-only content can still be changed here. In EPiServer, changing read-only content
        /// throws.
        /// </summary>
        public void MakeReadOnly()
        {
            IsReadOnly = true;
        }

        public virtual object CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            clone._property = null;
            clone.IsReadOnly = false;
            clone.ContentLink = ContentLink == null ? null : new ContentReference(ContentLink.ID, ContentLink.WorkID);
            clone.ExistingLanguages = ExistingLanguages == null ? new List<CultureInfo>() : ExistingLanguages.ToList();
            return clone;
        }

        public IContentSecurityDescriptor GetContentSecurityDescriptor()
        {
            return ServiceLocator.Current.GetInstance<IContentSecurityRepository>().Get(ContentLink);
        }
    }

    public abstract class PageData : ContentData
    {
        public PageReference PageLink
        {
            get { return ContentReference.IsNullOrEmpty(ContentLink) ? null : new PageReference(ContentLink); }
        }

        public PageReference ParentPageLink
        {
            get { return ContentReference.IsNullOrEmpty(ParentLink) ? null : new PageReference(ParentLink); }
        }

        public string PageName
        {
            get { return Name; }
            set { Name = value; }
        }

        public string PageTypeName
        {
            get
            {
                var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(GetType());
                return contentType == null ? null : contentType.Name;
            }
        }

        public string URLSegment { get; set; }

        public string LanguageID
        {
            get { return Language == null ? null : Language.Name; }
        }
    }

    public abstract class BlockData : ContentData
    {
    }

    public abstract class MediaData : ContentData
    {
        public virtual Blob BinaryData { get; set; }

        public virtual Blob Thumbnail { get; set; }

        public virtual string MimeType
        {
            get { return MimeTypes.For(BinaryData == null ? Name : BinaryData.ID.AbsolutePath); }
        }

        /// <summary>
        /// The blob container of this media: one folder per media item.
        /// </summary>
        public virtual Uri BinaryDataContainer
        {
            get { return Blob.GetContainerIdentifier(ContentGuid); }
        }
    }

    public abstract class ImageData : MediaData
    {
    }

    public class ContentFolder : ContentData
    {
    }

    public class ContentAssetFolder : ContentFolder
    {
        public Guid ContentOwnerID { get; set; }
    }

    /// <summary>
    /// The root of the content tree.
    /// </summary>
    public class SysRoot : PageData
    {
    }

    /// <summary>
    /// The waste basket under the root.
    /// </summary>
    public class SysRecycleBin : PageData
    {
    }

    public class XhtmlString
    {
        private readonly string _html;

        public XhtmlString()
        {
            _html = string.Empty;
        }

        public XhtmlString(string html)
        {
            _html = html ?? string.Empty;
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(_html); }
        }

        public string ToHtmlString()
        {
            return _html;
        }

        public override string ToString()
        {
            return _html;
        }
    }

    public class ContentAreaItem
    {
        public ContentReference ContentLink { get; set; }
        public Guid ContentGuid { get; set; }
    }

    public class ContentArea
    {
        public ContentArea()
        {
            Items = new List<ContentAreaItem>();
        }

        public IList<ContentAreaItem> Items { get; private set; }

        /// <summary>
        /// The items whose content exists and that the current user may read.
        /// </summary>
        public IEnumerable<ContentAreaItem> FilteredItems
        {
            get
            {
                // This stub keeps an item only if its content exists and the current principal has
                // read access. EPiServer's FilteredItems also leaves out content that is not
                // published.
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                return Items.Where(item =>
                {
                    var content = repository.Get<IContent>(item.ContentLink) as IContentSecurable;
                    return content != null && content.GetContentSecurityDescriptor().HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.Read);
                }).ToList();
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }
    }

    public class ContentEventArgs : EventArgs
    {
        public ContentEventArgs(ContentReference contentLink, IContent content)
        {
            ContentLink = contentLink;
            Content = content;
        }

        public ContentReference ContentLink { get; set; }
        public IContent Content { get; set; }
        public bool CancelAction { get; set; }
    }

    public interface ILanguageSelector
    {
        string LanguageBranch { get; }
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(ContentReference contentLink)
            : base(string.Format("Content with id {0} was not found", contentLink))
        {
        }
    }

    public class AccessDeniedException : Exception
    {
        public AccessDeniedException() : base("Access was denied to content")
        {
        }
    }

    internal static class MimeTypes
    {
        public static string For(string path)
        {
            return System.Web.MimeMapping.GetMimeMapping(path ?? string.Empty);
        }
    }
}

namespace EPiServer
{
    using EPiServer.Core;

    public class LanguageSelector : ILanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        public string LanguageBranch { get; private set; }

        public static ILanguageSelector AutoDetect()
        {
            return new LanguageSelector(null);
        }

        /// <summary>
        /// In this stub, MasterLanguage gives the same selector with a null branch as AutoDetect,
        /// so the two cannot be told apart. In EPiServer, MasterLanguage asks for the master
        /// language branch.
        /// </summary>
        public static ILanguageSelector MasterLanguage()
        {
            return new LanguageSelector(null);
        }
    }

    /// <summary>
    /// A link as stored by Url properties; a permanent link looks like ~/link/{guid}.aspx.
    /// </summary>
    public class Url
    {
        public Url(string url)
        {
            OriginalString = url ?? string.Empty;
        }

        public string OriginalString { get; private set; }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(OriginalString);
        }

        public static bool IsNullOrEmpty(Url url)
        {
            return url == null || url.IsEmpty();
        }

        public override string ToString()
        {
            return OriginalString;
        }
    }
}
