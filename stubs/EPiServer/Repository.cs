/*
 * Stand-in for EPiServer's content repository (DataFactory): an in-memory content tree kept for
 * the life of the process. Each content keeps its versions per language branch; a load gives the
 * published version of the branch (the master branch when the asked one doesn't exist, the
 * latest version when nothing is published yet) as a fresh writable copy. Saving makes a new
 * version and sets its link on the saved object. Properties that aren't culture specific take the
 * master branch's values in every branch. Publishing raises PublishedContent. Images get a
 * thumbnail when saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;

namespace EPiServer.DataAccess
{
    [Flags]
    public enum SaveAction
    {
        Default = 0,
        Save = 1,
        CheckIn = 2,
        Publish = 3,
        Reject = 4,
        Schedule = 5,
        ForceNewVersion = 128,
        ForceCurrentVersion = 256,
        SkipValidation = 512
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;
        T Get<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData;
        T Get<T>(Guid contentGuid) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData;
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
    }

    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContentData;
        T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData;
        ContentReference Save(IContent content, SaveAction action, AccessLevel access);
        ContentReference Save(IContent content, SaveAction action);
        void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access);
        void Delete(ContentReference contentLink, bool forceDelete);
    }

    public class ContentVersion
    {
        public ContentReference ContentLink { get; set; }
        public VersionStatus Status { get; set; }
        public string LanguageBranch { get; set; }
        public DateTime Saved { get; set; }
        public string SavedBy { get; set; }
        public string Name { get; set; }
    }

    public interface IContentVersionRepository
    {
        IEnumerable<ContentVersion> List(ContentReference contentLink);
        ContentVersion LoadPublished(ContentReference contentLink);
    }

    public class DataFactory : IContentRepository, IContentVersionRepository, IContentSecurityRepository
    {
        private class Version
        {
            public int WorkId;
            public string Language;
            public VersionStatus Status;
            public ContentData Data;
            public DateTime Saved;
            public string SavedBy;
        }

        private class Node
        {
            public int Id;
            public Guid Guid;
            public int ParentId;
            public string MasterLanguage;
            public int LastWorkId;
            public readonly List<int> Children = new List<int>();
            public readonly List<Version> Versions = new List<Version>();
            public ContentAccessControlList Acl;
        }

        private static DataFactory _instance;
        private readonly object _lock = new object();
        private readonly Dictionary<int, Node> _nodes = new Dictionary<int, Node>();
        private int _lastId;

        public static DataFactory Instance
        {
            get { return _instance ?? (_instance = new DataFactory()); }
            set { _instance = value; }
        }

        public event EventHandler<ContentEventArgs> SavedContent;
        public event EventHandler<ContentEventArgs> PublishedContent;
        public event EventHandler<ContentEventArgs> DeletedContent;

        /// <summary>
        /// The language given to new localizable content when none is set.
        /// </summary>
        public string DefaultLanguage { get; set; } = "en";

        #region Loading

        public T Get<T>(ContentReference contentLink) where T : IContentData
        {
            return Get<T>(contentLink, (ILanguageSelector)null);
        }

        public T Get<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData
        {
            if (ContentReference.IsNullOrEmpty(contentLink))
            {
                return default(T);
            }
            lock (_lock)
            {
                Node node;
                // An unknown ID gives default(T) in this stub, unlike EPiServer, which throws
                // ContentNotFoundException.
                if (!_nodes.TryGetValue(contentLink.ID, out node))
                {
                    return default(T);
                }
                var version = contentLink.WorkID > 0
                    ? node.Versions.FirstOrDefault(v => v.WorkId == contentLink.WorkID)
                    : Current(node, selector == null ? null : selector.LanguageBranch);
                // Content that is not a T also gives default(T) here, whereas EPiServer throws
                // TypeMismatchException.
                return version != null && version.Data is T ? (T)(object)Copy(node, version, contentLink.WorkID > 0) : default(T);
            }
        }

        public T Get<T>(Guid contentGuid) where T : IContentData
        {
            int id;
            lock (_lock)
            {
                id = _nodes.Values.Where(n => n.Guid == contentGuid).Select(n => n.Id).FirstOrDefault();
            }
            return Get<T>(new ContentReference(id));
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData
        {
            return GetChildren<T>(contentLink, null);
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, ILanguageSelector selector) where T : IContentData
        {
            List<int> children;
            lock (_lock)
            {
                Node node;
                if (ContentReference.IsNullOrEmpty(contentLink) || !_nodes.TryGetValue(contentLink.ID, out node))
                {
                    return new List<T>();
                }
                children = node.Children.ToList();
            }
            return children.Select(id => Get<IContentData>(new ContentReference(id), selector))
                .OfType<T>()
                .Where(c => !(c is IContent) || !((IContent)c).IsDeleted)
                .ToList();
        }

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            var result = new List<ContentReference>();
            lock (_lock)
            {
                Node node;
                if (!ContentReference.IsNullOrEmpty(contentLink) && _nodes.TryGetValue(contentLink.ID, out node))
                {
                    AddDescendents(node, result);
                }
            }
            return result;
        }

        private void AddDescendents(Node node, List<ContentReference> result)
        {
            foreach (var childId in node.Children)
            {
                result.Add(new ContentReference(childId));
                AddDescendents(_nodes[childId], result);
            }
        }

        /// <summary>
        /// The version a load without a version id gives in the language: the published version of
        /// the branch, else its latest; the master branch when the language has no branch.
        /// </summary>
        private Version Current(Node node, string language)
        {
            var branch = node.Versions.Where(v => string.Equals(v.Language, language, StringComparison.OrdinalIgnoreCase)).ToList();
            if (string.IsNullOrEmpty(language) || branch.Count == 0)
            {
                branch = node.Versions.Where(v => v.Language == node.MasterLanguage).ToList();
            }
            return branch.LastOrDefault(v => v.Status == VersionStatus.Published) ?? branch.LastOrDefault();
        }

        /// <summary>
        /// A writable copy of the version; its link names the version only when it was asked for.
        /// </summary>
        private ContentData Copy(Node node, Version version, bool withVersion)
        {
            // Every load returns a writable clone in this stub, unlike EPiServer, which hands out
            // read-only instances that must go through CreateWritableClone before they are changed
            // and saved.
            var copy = (ContentData)version.Data.CreateWritableClone();
            copy.ContentLink = new ContentReference(node.Id, withVersion ? version.WorkId : 0);
            copy.Status = version.Status;
            copy.ExistingLanguages = node.Versions.Where(v => v.Language != null).Select(v => v.Language).Distinct()
                .Where(l => l.Length > 0).Select(CultureInfo.GetCultureInfo).ToList();
            return copy;
        }

        #endregion

        #region Saving

        public T GetDefault<T>(ContentReference parentLink) where T : IContentData
        {
            return GetDefault<T>(parentLink, null);
        }

        public T GetDefault<T>(ContentReference parentLink, CultureInfo language) where T : IContentData
        {
            var content = (ContentData)(object)Activator.CreateInstance(typeof(T));
            var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(typeof(T));
            content.ParentLink = parentLink;
            content.ContentGuid = Guid.NewGuid();
            content.ContentTypeID = contentType == null ? 0 : contentType.ID;
            if (IsLocalized(content))
            {
                content.Language = language ?? CultureInfo.GetCultureInfo(DefaultLanguage);
                content.MasterLanguage = content.Language;
            }
            return (T)(object)content;
        }

        public ContentReference Save(IContent content, SaveAction action)
        {
            return Save(content, action, AccessLevel.Edit);
        }

        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            var data = (ContentData)content;
            var principal = PrincipalInfo.CurrentPrincipal;
            // Publish is 3, so only actions holding both low bits publish: Publish, or Publish
            // combined with a flag such as ForceNewVersion (131 & 3 == 3); Schedule is 5 and 5 & 3
            // == 1, so it does not. Every other action, Save, CheckIn, Reject and Schedule among
            // them, stores a CheckedIn version, unlike EPiServer, where Save leaves a CheckedOut
            // version, Reject a Rejected one and Schedule a DelayedPublish one.
            var publish = (action & SaveAction.Publish) == SaveAction.Publish;
            var now = DateTime.Now;
            ContentReference savedLink;
            lock (_lock)
            {
                Node node;
                var isNew = ContentReference.IsNullOrEmpty(data.ContentLink) || !_nodes.TryGetValue(data.ContentLink.ID, out node);
                if (access != AccessLevel.NoAccess)
                {
                    var checkedLink = isNew ? data.ParentLink : data.ContentLink;
                    if (!Get(checkedLink).HasAccess(principal, isNew ? AccessLevel.Create : access))
                    {
                        throw new AccessDeniedException();
                    }
                }
                if (isNew)
                {
                    node = new Node
                    {
                        Id = ++_lastId,
                        Guid = data.ContentGuid == Guid.Empty ? Guid.NewGuid() : data.ContentGuid,
                        ParentId = ContentReference.IsNullOrEmpty(data.ParentLink) ? 0 : data.ParentLink.ID,
                        MasterLanguage = IsLocalized(data) ? (data.Language ?? CultureInfo.GetCultureInfo(DefaultLanguage)).Name : string.Empty,
                        Acl = new ContentAccessControlList(null) { IsInherited = true }
                    };
                    _nodes.Add(node.Id, node);
                    Node parent;
                    if (_nodes.TryGetValue(node.ParentId, out parent))
                    {
                        parent.Children.Add(node.Id);
                    }
                    data.ContentGuid = node.Guid;
                    data.Created = now;
                    data.CreatedBy = principal.Identity.Name;
                }
                else
                {
                    node = _nodes[data.ContentLink.ID];
                }

                var language = IsLocalized(data) ? (data.Language ?? CultureInfo.GetCultureInfo(node.MasterLanguage)).Name : string.Empty;
                if (IsLocalized(data))
                {
                    data.Language = CultureInfo.GetCultureInfo(language);
                    data.MasterLanguage = CultureInfo.GetCultureInfo(node.MasterLanguage);
                }
                data.Changed = now;
                data.ChangedBy = principal.Identity.Name;
                data.Saved = now;
                data.ParentLink = node.ParentId == 0 ? ContentReference.EmptyReference : new ContentReference(node.ParentId);
                if (data is ImageData)
                {
                    CreateThumbnail((ImageData)data);
                }

                // Each save adds a version with the next WorkId; ForceCurrentVersion is not
                // honoured here, whereas EPiServer then writes into the current version instead of
                // adding one.
                var version = new Version
                {
                    WorkId = ++node.LastWorkId,
                    Language = language,
                    Status = publish ? VersionStatus.Published : VersionStatus.CheckedIn,
                    Saved = now,
                    SavedBy = principal.Identity.Name
                };
                savedLink = new ContentReference(node.Id, version.WorkId);
                data.ContentLink = savedLink;
                data.Status = version.Status;
                version.Data = (ContentData)data.CreateWritableClone();
                if (language != node.MasterLanguage)
                {
                    var master = Current(node, node.MasterLanguage);
                    if (master != null)
                    {
                        CopyCommonProperties(master.Data, version.Data);
                    }
                }
                if (publish)
                {
                    foreach (var previous in node.Versions.Where(v => v.Language == language && v.Status == VersionStatus.Published))
                    {
                        previous.Status = VersionStatus.PreviouslyPublished;
                    }
                    if (language == node.MasterLanguage)
                    {
                        foreach (var other in node.Versions.Where(v => v.Language != language && v.Status == VersionStatus.Published))
                        {
                            CopyCommonProperties(version.Data, other.Data);
                        }
                    }
                }
                node.Versions.Add(version);
            }

            // Only the after-events are raised in this stub; EPiServer also raises SavingContent
            // and PublishingContent before storing, and handlers there can cancel the save.
            Raise(SavedContent, savedLink, data);
            if (publish)
            {
                Raise(PublishedContent, savedLink, data);
            }
            return savedLink;
        }

        /// <summary>
        /// Properties that are not culture specific hold one value for all language branches: the
        /// master branch's.
        /// </summary>
        private static void CopyCommonProperties(ContentData source, ContentData target)
        {
            foreach (var property in source.Property.Where(p => p.PropertyDefinitionID > 0 && !p.IsLanguageSpecific))
            {
                target.Property[property.Name].Value = property.Value;
            }
        }

        private static bool IsLocalized(ContentData content)
        {
            return content is PageData || content is BlockData;
        }

        /// <summary>
        /// A 48 by 48 PNG of the image, in the image's blob container.
        /// </summary>
        private static void CreateThumbnail(ImageData image)
        {
            if (image.BinaryData == null)
            {
                return;
            }
            try
            {
                var thumbnail = ServiceLocator.Current.GetInstance<IBlobFactory>().CreateBlob(image.BinaryDataContainer, "_Thumbnail.png");
                using (var source = image.BinaryData.OpenRead())
                using (var original = Image.FromStream(source))
                using (var small = new Bitmap(original, new Size(48, 48)))
                using (var target = thumbnail.OpenWrite())
                {
                    small.Save(target, ImageFormat.Png);
                }
                image.Thumbnail = thumbnail;
            }
            catch (ArgumentException)
            {
                // Not an image that System.Drawing can read: no thumbnail.
                image.Thumbnail = null;
            }
        }

        private void Raise(EventHandler<ContentEventArgs> handler, ContentReference contentLink, IContent content)
        {
            if (handler != null)
            {
                handler(this, new ContentEventArgs(contentLink, content));
            }
        }

        public void Delete(ContentReference contentLink, bool forceDelete)
        {
            Delete(contentLink, forceDelete, AccessLevel.Delete);
        }

        /// <summary>
        /// forceDelete is ignored in this stub, unlike EPiServer, which refuses to delete content
        /// that other content references unless it is set.
        /// </summary>
        public void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access)
        {
            IContent deleted = Get<IContent>(contentLink);
            lock (_lock)
            {
                Node node;
                if (ContentReference.IsNullOrEmpty(contentLink) || !_nodes.TryGetValue(contentLink.ID, out node))
                {
                    throw new ContentNotFoundException(contentLink);
                }
                if (access != AccessLevel.NoAccess && !Get(contentLink).HasAccess(PrincipalInfo.CurrentPrincipal, access))
                {
                    throw new AccessDeniedException();
                }
                Node parent;
                if (_nodes.TryGetValue(node.ParentId, out parent))
                {
                    parent.Children.Remove(node.Id);
                }
                var removed = new List<ContentReference> { contentLink };
                AddDescendents(node, removed);
                foreach (var reference in removed)
                {
                    _nodes.Remove(reference.ID);
                }
            }
            Raise(DeletedContent, contentLink, deleted);
        }

        #endregion

        #region Versions

        public IEnumerable<ContentVersion> List(ContentReference contentLink)
        {
            lock (_lock)
            {
                Node node;
                if (ContentReference.IsNullOrEmpty(contentLink) || !_nodes.TryGetValue(contentLink.ID, out node))
                {
                    return new List<ContentVersion>();
                }
                return node.Versions.Select(v => new ContentVersion
                {
                    ContentLink = new ContentReference(node.Id, v.WorkId),
                    Status = v.Status,
                    LanguageBranch = v.Language,
                    Saved = v.Saved,
                    SavedBy = v.SavedBy,
                    Name = v.Data.Name
                }).ToList();
            }
        }

        public ContentVersion LoadPublished(ContentReference contentLink)
        {
            return List(contentLink).LastOrDefault(v => v.Status == VersionStatus.Published);
        }

        #endregion

        #region Access control

        /// <summary>
        /// The access control list in effect for the content: its own, or its nearest ancestor's
        /// when it inherits.
        /// </summary>
        public IContentSecurityDescriptor Get(ContentReference contentLink)
        {
            lock (_lock)
            {
                Node node;
                if (ContentReference.IsNullOrEmpty(contentLink) || !_nodes.TryGetValue(contentLink.ID, out node))
                {
                    return new ContentAccessControlList(contentLink);
                }
                var source = node;
                while (source.Acl.IsInherited && _nodes.ContainsKey(source.ParentId))
                {
                    source = _nodes[source.ParentId];
                }
                var result = new ContentAccessControlList(new ContentReference(node.Id)) { IsInherited = node.Acl.IsInherited };
                foreach (var entry in source.Acl.Entries)
                {
                    result.AddEntry(entry);
                }
                return result;
            }
        }

        public void Save(ContentReference contentLink, IContentSecurityDescriptor descriptor, SecuritySaveType securitySaveType)
        {
            lock (_lock)
            {
                var node = _nodes[contentLink.ID];
                node.Acl = new ContentAccessControlList(new ContentReference(node.Id)) { IsInherited = descriptor.IsInherited };
                foreach (var entry in descriptor.Entries)
                {
                    node.Acl.AddEntry(entry);
                }
                if (securitySaveType == SecuritySaveType.ReplaceChildPermissions)
                {
                    var descendents = new List<ContentReference>();
                    AddDescendents(node, descendents);
                    foreach (var descendent in descendents)
                    {
                        _nodes[descendent.ID].Acl = new ContentAccessControlList(descendent) { IsInherited = true };
                    }
                }
            }
        }

        #endregion
    }
}
