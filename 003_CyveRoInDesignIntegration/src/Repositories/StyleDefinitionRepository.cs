/*
 * Keeps named groups of text styles as XML media files in one content folder under the site's
 * global assets root. The folder name is read from configuration. Reading a group loads its media
 * file and parses the `style` elements. Saving writes a fresh XML blob and publishes the file,
 * either as a new one or as a writable clone of an existing one. A built-in "Default" group is
 * read from an XML resource file shipped with the module; it is never stored in the folder. It
 * always comes first when all groups are listed. Content access checks are bypassed on every save
 * and delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Shell;
using log4net;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Configuration;
using CyveRo.InDesignIntegration.Models;
using CyveRo.InDesignIntegration.Models.Media;

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// Registered as a singleton. The container obtains the instance through the static Instance
    /// property.
    /// </summary>
    [ServiceConfigurationAttribute(typeof(IStyleDefinitionRepository), Lifecycle = ServiceInstanceScope.Singleton, FactoryMember = "Instance")]
    public class StyleDefinitionRepository: IStyleDefinitionRepository
    {
        /// <summary>
        /// Name given to the group built from the shipped resource file.
        /// </summary>
        public const string DefaultStyleDefinitionGroupName = "Default";
        private static StyleDefinitionRepository _instance;

        /// <summary>
        /// Created on first read. Code in the same assembly can swap it through the internal
        /// setter.
        /// </summary>
        public static StyleDefinitionRepository Instance
        {
            get
            {
                return _instance ?? (_instance = new StyleDefinitionRepository());
            }
            internal set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Returns null in four cases: the configured folder name is empty, the reference is empty,
        /// the content is not found, or any exception occurs while loading or parsing (the
        /// exception is logged).
        /// </summary>
        public StyleDefinitionGroup GetStyleDefinitionGroup(ContentReference contentReference)
        {

            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");
            if (string.IsNullOrEmpty(config.CmsStyleDefinitionGroupFolder))
            {
                return null;
            }

            if (ContentReference.IsNullOrEmpty(contentReference))
            {
                return null;
            }

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            try
            {
                // If the reference points to content that is not a style group file, the load
                // fails inside the try block. The caller then gets null instead of an exception.
                var styleDefinitionContentFile = contentRepository.Get<StyleDefinitionGroupFile>(contentReference);
                if (styleDefinitionContentFile == null)
                {
                    return null;
                }

                // ContentReferenceId holds the content link as a string. SaveStyleDefinitionGroup
                // turns it back into a ContentReference to find the same file again.
                var styleDefinitionGroup = new StyleDefinitionGroup()
                {
                    Name = styleDefinitionContentFile.Name,
                    ContentReferenceId = styleDefinitionContentFile.ContentLink.ToString()
                };

                // A file without binary data gives a group with StyleDefinitions left at its
                // initial value.
                if (styleDefinitionContentFile.BinaryData != null)
                {
                    using (var readStream = styleDefinitionContentFile.BinaryData.OpenRead())
                    {
                        styleDefinitionGroup.StyleDefinitions = ReadStyleDefinitions(readStream);
                    }
                }

                return styleDefinitionGroup;
            }
            catch (Exception ex)
            {
                var log = LogManager.GetLogger(GetType());
                log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Updates the existing file when ContentReferenceId is set and that file loads. Otherwise
        /// it creates a new file in the style folder, so a group with an empty ContentReferenceId,
        /// such as the default group, is saved as a new file. It returns false only when no file
        /// object could be obtained.
        /// </summary>
        public bool SaveStyleDefinitionGroup(StyleDefinitionGroup styleDefinitionGroup)
        {
            // Ensures the folder exists, because it is the parent when a new file is created.
            var cmsStyleDefinitionDirectory = GetOrCreateStyleDefinitionDirectory();
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();

            StyleDefinitionGroupFile styleDefinitionContentFile = null;
            StyleDefinitionGroupFile currentStyleDefinitionContentFile = null;
            if(!string.IsNullOrEmpty(styleDefinitionGroup.ContentReferenceId))
            {
               currentStyleDefinitionContentFile = contentRepository.Get<StyleDefinitionGroupFile>(new ContentReference(styleDefinitionGroup.ContentReferenceId));
            }

            if (currentStyleDefinitionContentFile != null)
            {
                // Loaded content is read-only. A writable clone is needed before Name and
                // BinaryData can be changed.
                styleDefinitionContentFile = currentStyleDefinitionContentFile.CreateWritableClone() as StyleDefinitionGroupFile;
            }
            else
            {
                styleDefinitionContentFile =
                    contentRepository.GetDefault<StyleDefinitionGroupFile>(cmsStyleDefinitionDirectory.ContentLink);
            }

            if (styleDefinitionContentFile != null)
            {
                styleDefinitionContentFile.Name = styleDefinitionGroup.Name;

                // A new blob is created on every save instead of overwriting the old one. The old
                // data stays in place until the file is published with the new blob.
                var styleDefinitionBlob = blobFactory.CreateBlob(styleDefinitionContentFile.BinaryDataContainer, ".xml");

                // The XML layout written here is a `styles` root with one `style` element per
                // definition, carrying each value as an attribute. ReadStyleDefinitions reads back
                // exactly this layout.
                using (Stream stream = styleDefinitionBlob.OpenWrite())
                {
                    using (var writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = false }))
                    {
                        writer.WriteStartDocument();

                        writer.WriteStartElement("styles");
                        foreach (var item in styleDefinitionGroup.StyleDefinitions)
                        {
                            // Definitions without a name are dropped from the saved file. For
                            // example, three definitions with one blank name give two `style`
                            // elements.
                            if (string.IsNullOrEmpty(item.Name))
                            {
                                continue;
                            }

                            writer.WriteStartElement("style", "");
                            writer.WriteAttributeString("name", item.Name);
                            writer.WriteAttributeString("color", item.Color);
                            writer.WriteAttributeString("font-family", item.FontFamily);
                            writer.WriteAttributeString("font-size", item.FontSize);
                            writer.WriteAttributeString("font-style", item.FontStyle);
                            writer.WriteAttributeString("text-align", item.TextAlign);
                            // bool.ToString writes True or False, and bool.TryParse in
                            // ReadStyleDefinitions reads both back correctly.
                            writer.WriteAttributeString("isDefault", item.IsDefault.ToString());
                            writer.WriteEndElement();

                        }

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }

                    stream.Flush();
                    stream.Close();
                }

                // The file points at the new blob only after the writer and stream are closed, so
                // it never refers to a blob that is only partly written.
                styleDefinitionContentFile.BinaryData = styleDefinitionBlob;
                // Publishes straight away, with AccessLevel.NoAccess so that no permission check
                // is made for the current user.
                contentRepository.Save(styleDefinitionContentFile,
                    EPiServer.DataAccess.SaveAction.Publish,
                    AccessLevel.NoAccess);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the default group from the XML resource file each time it is called. If the file
        /// is missing, StyleDefinitions keeps its initial value. The result is never stored in the
        /// content repository.
        /// </summary>
        public StyleDefinitionGroup CreateDefaultStyleDefinitionGroup()
        {
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");

            // Resolves the resource path of this module, which MapPath then turns into a disk
            // path. This needs a current HTTP request, because HttpContext.Current is used.
            var relativeFileName = Paths.ToResource(GetType(), "Configs/DefaultStyleDefinitions.xml");
            var styleDefinitionGroup = new StyleDefinitionGroup()
            {
                Name = DefaultStyleDefinitionGroupName,
                ContentReferenceId = string.Empty
            };

            var fileName = System.Web.HttpContext.Current.Server.MapPath(relativeFileName);
            if (File.Exists(fileName))
            {
                using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    styleDefinitionGroup.StyleDefinitions = ReadStyleDefinitions(stream);
                }
            }

            styleDefinitionGroup.IsDefault = true;
            return styleDefinitionGroup;
        }

        /// <summary>
        /// Returns an empty list when no folder name is configured. Otherwise the default group
        /// comes first, followed by every parseable group found below the folder.
        /// </summary>
        public List<StyleDefinitionGroup> GetAllStyleDefinitionGroups()
        {
            var styleDefinitionGroups = new List<StyleDefinitionGroup>();
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");
            if (!string.IsNullOrEmpty(config.CmsStyleDefinitionGroupFolder))
            {
                var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
                var styleDefinitionDirectory = GetOrCreateStyleDefinitionDirectory();

                var defaultStyleDefinitionGroup = CreateDefaultStyleDefinitionGroup();
                styleDefinitionGroups.Add(defaultStyleDefinitionGroup);

                // GetDescendents returns every content item below the folder, not just direct
                // children. Items that are not style group files come back as null from
                // GetStyleDefinitionGroup and are filtered out.
                var styleDefinitionRefences = contentRepository.GetDescendents(styleDefinitionDirectory.ContentLink);
                styleDefinitionGroups.AddRange(styleDefinitionRefences.Where(styleRef => !ContentReference.IsNullOrEmpty(styleRef))
                    .Select(GetStyleDefinitionGroup).Where(styleDefinition => styleDefinition != null));
            }

            return styleDefinitionGroups;
        }

        /// <summary>
        /// Finds the child folder of the global assets root whose name equals the configured name,
        /// and creates and publishes it if none exists. SingleOrDefault throws if two folders have
        /// that name.
        /// </summary>
        public ContentFolder GetOrCreateStyleDefinitionDirectory()
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var globalAssetsFolder = SiteDefinition.Current.GlobalAssetsRoot;

            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");
            var cmsStyleDefinitionDirectory = contentRepository.GetChildren<ContentFolder>(globalAssetsFolder)
                .SingleOrDefault(c => c.Name == config.CmsStyleDefinitionGroupFolder);
            if (cmsStyleDefinitionDirectory != null)
            {
                return cmsStyleDefinitionDirectory;
            }

            // The new folder is created under the global assets root with the configured name. It
            // is published without an access check, so it is available at once.
            cmsStyleDefinitionDirectory = contentRepository.GetDefault<ContentFolder>(globalAssetsFolder);
            cmsStyleDefinitionDirectory.Name = config.CmsStyleDefinitionGroupFolder;
            contentRepository.Save(cmsStyleDefinitionDirectory, EPiServer.DataAccess.SaveAction.Publish,
                AccessLevel.NoAccess);
            return cmsStyleDefinitionDirectory;
        }

        /// <summary>
        /// Deletes the file only after it loads as a style group file. The true argument forces the
        /// delete even when other content still references the file.
        /// </summary>
        public bool DeleteStyleDefinitionGroup(ContentReference contentReference)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var styleDefinitionContent = contentRepository.Get<StyleDefinitionGroupFile>(contentReference);
            if (styleDefinitionContent != null)
            {
                contentRepository.Delete(contentReference, true, AccessLevel.NoAccess);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds every element named `style`, in any letter case, at any depth, and reads its
        /// attributes. An attribute that is absent becomes null.
        /// </summary>
        private List<StyleDefinition> ReadStyleDefinitions(Stream readStream)
        {
            var styleDefinitions = new List<StyleDefinition>();
            using (var reader = XmlReader.Create(readStream, new XmlReaderSettings { IgnoreComments = true }))
            {
                // Moves to the first node. The version value read next is not used.
                reader.Read();
                reader.GetAttribute("version");

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLowerInvariant() == "style")
                    {
                        var style = new StyleDefinition
                        {
                            Name = reader.GetAttribute("name"),
                            Color = reader.GetAttribute("color"),
                            FontFamily = reader.GetAttribute("font-family"),
                            FontSize = reader.GetAttribute("font-size"),
                            FontStyle = reader.GetAttribute("font-style"),
                            TextAlign = reader.GetAttribute("text-align")
                        };

                        var isDefault = false;
                        // TryParse sets isDefault to false when it fails, so a missing value or
                        // something like "yes" counts as not default.
                        bool.TryParse(reader.GetAttribute("isDefault"), out isDefault);
                        style.IsDefault = isDefault;

                        styleDefinitions.Add(style);
                    }
                }
            }

            return styleDefinitions;
        }


    }
}
