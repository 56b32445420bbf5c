/*
 * Stand-in for EPiServer's content references: a content id with an optional version (work id),
 * written "ID" or "ID_WorkID". The well-known references come from the current site definition.
 */
using System;
using System.Globalization;
using EPiServer.Web;

namespace EPiServer.Core
{
    [Serializable]
    public class ContentReference : IComparable
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);

        public ContentReference()
        {
        }

        public ContentReference(int contentId)
        {
            ID = contentId;
        }

        public ContentReference(int contentId, int versionId)
        {
            ID = contentId;
            WorkID = versionId;
        }

        public ContentReference(string complexReference)
        {
            ContentReference parsed;
            if (!TryParse(complexReference, out parsed))
            {
                throw new FormatException(string.Format("'{0}' is not a valid content reference", complexReference));
            }
            ID = parsed.ID;
            WorkID = parsed.WorkID;
        }

        public int ID { get; set; }

        public int WorkID { get; set; }

        public string ProviderName { get; set; }

        public static ContentReference StartPage
        {
            get { return SiteDefinition.Current.StartPage; }
        }

        public static ContentReference RootPage
        {
            get { return SiteDefinition.Current.RootPage; }
        }

        public static ContentReference WasteBasket
        {
            get { return SiteDefinition.Current.WasteBasket; }
        }

        public static ContentReference GlobalBlockFolder
        {
            get { return SiteDefinition.Current.GlobalAssetsRoot; }
        }

        public static ContentReference SiteBlockFolder
        {
            get { return SiteDefinition.Current.SiteAssetsRoot; }
        }

        public static bool IsNullOrEmpty(ContentReference contentLink)
        {
            return contentLink == null || contentLink.ID == 0;
        }

        public static bool TryParse(string complexReference, out ContentReference result)
        {
            result = null;
            if (string.IsNullOrEmpty(complexReference))
            {
                return false;
            }
            var parts = complexReference.Split('_');
            int id, workId = 0;
            // A third part separated by an underscore fails here. So a reference with a provider
            // name, which EPiServer writes as ID_WorkID_Provider, does not parse, and ProviderName
            // is never filled.
            if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out id)
                || (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out workId)))
            {
                return false;
            }
            result = new ContentReference(id, workId);
            return true;
        }

        public static ContentReference Parse(string complexReference)
        {
            return new ContentReference(complexReference);
        }

        public bool CompareToIgnoreWorkID(ContentReference contentReference)
        {
            return contentReference != null && contentReference.ID == ID;
        }

        public ContentReference ToReferenceWithoutVersion()
        {
            return new ContentReference(ID);
        }

        public int CompareTo(object obj)
        {
            var other = obj as ContentReference;
            return other == null ? 1 : ID != other.ID ? ID.CompareTo(other.ID) : WorkID.CompareTo(other.WorkID);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ContentReference;
            return other != null && other.ID == ID && other.WorkID == WorkID;
        }

        public override int GetHashCode()
        {
            return ID ^ (WorkID << 16);
        }

        public override string ToString()
        {
            return WorkID > 0
                ? string.Format(CultureInfo.InvariantCulture, "{0}_{1}", ID, WorkID)
                : ID.ToString(CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public class PageReference : ContentReference
    {
        public PageReference()
        {
        }

        public PageReference(int pageId) : base(pageId)
        {
        }

        public PageReference(ContentReference contentLink) : base(contentLink.ID, contentLink.WorkID)
        {
        }
    }
}
