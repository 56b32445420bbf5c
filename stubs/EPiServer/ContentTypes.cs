/*
 * Stand-in for EPiServer's content type model: content types are found from the content classes
 * of the loaded assemblies (the stand-in's own base types and every class marked [ContentType]);
 * their property definitions come from the classes' public read/write properties and the
 * attributes on them (Display, Editable, ScaffoldColumn, CultureSpecific, UIHint).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public int Order { get; set; }
        public bool AvailableInEditMode { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CultureSpecificAttribute : Attribute
    {
        public CultureSpecificAttribute(bool isCultureSpecific = true)
        {
            IsCultureSpecific = isCultureSpecific;
        }

        public bool IsCultureSpecific { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    public enum Availability
    {
        Undefined,
        All,
        None,
        Specific
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AvailableContentTypesAttribute : Attribute
    {
        public AvailableContentTypesAttribute()
        {
        }

        public AvailableContentTypesAttribute(Availability availability)
        {
            Availability = availability;
        }

        public Availability Availability { get; set; }
        public Type[] Include { get; set; }
        public Type[] Exclude { get; set; }
        public Type[] IncludeOn { get; set; }
        public Type[] ExcludeOn { get; set; }
    }
}

namespace EPiServer.Framework.DataAnnotations
{
    /// <summary>
    /// Names the file extensions (comma separated) that a media class stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MediaDescriptorAttribute : Attribute
    {
        public string ExtensionString { get; set; }

        public string[] Extensions
        {
            get { return (ExtensionString ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).ToArray(); }
        }
    }
}

namespace EPiServer.Web
{
    /// <summary>
    /// Well-known UI hints.
    /// </summary>
    public static class UIHint
    {
        public const string Textarea = "textarea";
        public const string MediaFile = "mediafile";
        public const string Image = "image";
        public const string AssetsFolder = "assetsfolder";
        public const string BlockFolder = "blockfolder";
    }
}

namespace EPiServer.DataAbstraction
{
    public static class SystemTabNames
    {
        public const string Content = "Information";
        public const string Settings = "Advanced";
        public const string PageHeader = "EPiServerCMS_SettingsPanel";
    }

    public class PropertyDefinitionType
    {
        public PropertyDefinitionType(Type definitionType)
        {
            DefinitionType = definitionType;
            Name = definitionType.Name.StartsWith("Property", StringComparison.Ordinal) ? definitionType.Name.Substring("Property".Length) : definitionType.Name;
        }

        public string Name { get; private set; }
        public Type DefinitionType { get; private set; }
    }

    public class PropertyDefinition
    {
        public int ID { get; set; }
        public int ContentTypeID { get; set; }
        public string Name { get; set; }
        public string EditCaption { get; set; }
        public string HelpText { get; set; }
        public string UIHint { get; set; }
        public string TabName { get; set; }
        public int FieldOrder { get; set; }
        public bool DisplayEditUI { get; set; }
        public bool LanguageSpecific { get; set; }
        public PropertyDefinitionType Type { get; set; }

        /// <summary>
        /// The property of the content class that this definition stands for.
        /// </summary>
        public PropertyInfo ClrProperty { get; set; }
    }

    public class ContentType
    {
        public ContentType()
        {
            PropertyDefinitions = new List<PropertyDefinition>();
        }

        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public Type ModelType { get; set; }

        public string ModelTypeString
        {
            get { return ModelType == null ? null : ModelType.AssemblyQualifiedName; }
        }

        public IList<PropertyDefinition> PropertyDefinitions { get; private set; }
    }

    public class PageType : ContentType
    {
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
        ContentType Load(int id);
        ContentType Load(string name);
        IEnumerable<ContentType> List();
    }

    public interface IPropertyDefinitionRepository
    {
        PropertyDefinition Load(int id);
    }

    /// <summary>
    /// Builds the content types from the content classes of the loaded assemblies that use the
    /// stand-in, once.
    /// </summary>
    public class ContentTypeRepository : IContentTypeRepository, IPropertyDefinitionRepository
    {
        private readonly object _lock = new object();
        private List<ContentType> _contentTypes;
        private Dictionary<int, PropertyDefinition> _definitions;

        private List<ContentType> ContentTypes
        {
            get
            {
                lock (_lock)
                {
                    if (_contentTypes == null)
                    {
                        Build();
                    }
                    return _contentTypes;
                }
            }
        }

        public ContentType Load(Type modelType)
        {
            return ContentTypes.FirstOrDefault(t => t.ModelType == modelType);
        }

        public ContentType Load(int id)
        {
            return ContentTypes.FirstOrDefault(t => t.ID == id);
        }

        public ContentType Load(string name)
        {
            return ContentTypes.FirstOrDefault(t => t.Name == name);
        }

        public IEnumerable<ContentType> List()
        {
            return ContentTypes;
        }

        PropertyDefinition IPropertyDefinitionRepository.Load(int id)
        {
            // Reading ContentTypes builds the property definitions as well.
            if (ContentTypes.Count == 0)
            {
                return null;
            }
            PropertyDefinition definition;
            return _definitions.TryGetValue(id, out definition) ? definition : null;
        }

        private void Build()
        {
            var stubName = typeof(ContentData).Assembly.GetName().Name;
            var modelTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == typeof(ContentData).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == stubName)))
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
                })
                .Where(t => typeof(ContentData).IsAssignableFrom(t) && !t.IsAbstract
                    && (t.Assembly == typeof(ContentData).Assembly || t.IsDefined(typeof(ContentTypeAttribute), false)))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();

            _contentTypes = new List<ContentType>();
            _definitions = new Dictionary<int, PropertyDefinition>();
            foreach (var modelType in modelTypes)
            {
                var attribute = (ContentTypeAttribute)modelType.GetCustomAttribute(typeof(ContentTypeAttribute), false);
                Guid guid;
                var contentType = typeof(PageData).IsAssignableFrom(modelType) ? new PageType() : new ContentType();
                // Content type IDs follow the ordinal order of the classes' full names, and
                // property definition IDs follow on from them. Adding or renaming a content class
                // can therefore shift other IDs. EPiServer keeps these IDs in its database.
                contentType.ID = _contentTypes.Count + 1;
                contentType.ModelType = modelType;
                contentType.Name = modelType.Name;
                contentType.GUID = attribute != null && Guid.TryParse(attribute.GUID, out guid) ? guid : Guid.Empty;
                contentType.DisplayName = attribute != null && !string.IsNullOrEmpty(attribute.DisplayName) ? attribute.DisplayName : modelType.Name;
                contentType.Description = attribute == null ? null : attribute.Description;
                contentType.GroupName = attribute == null ? null : attribute.GroupName;

                foreach (var clrProperty in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                        && p.DeclaringType.Assembly != typeof(ContentData).Assembly
                        && !p.IsDefined(typeof(IgnoreAttribute), true)))
                {
                    var display = clrProperty.GetCustomAttribute<DisplayAttribute>(true);
                    var editable = clrProperty.GetCustomAttribute<EditableAttribute>(true);
                    var scaffold = clrProperty.GetCustomAttribute<ScaffoldColumnAttribute>(true);
                    var cultureSpecific = clrProperty.GetCustomAttribute<CultureSpecificAttribute>(true);
                    var uiHint = clrProperty.GetCustomAttribute<UIHintAttribute>(true);
                    var definition = new PropertyDefinition
                    {
                        ID = _definitions.Count + 1,
                        ContentTypeID = contentType.ID,
                        Name = clrProperty.Name,
                        EditCaption = display != null && !string.IsNullOrEmpty(display.Name) ? display.Name : clrProperty.Name,
                        HelpText = display == null ? null : display.Description,
                        TabName = display == null ? null : display.GroupName,
                        FieldOrder = display != null && display.GetOrder().HasValue ? display.GetOrder().Value : 0,
                        UIHint = uiHint == null ? null : uiHint.UIHint,
                        DisplayEditUI = (editable == null || editable.AllowEdit) && (scaffold == null || scaffold.Scaffold),
                        LanguageSpecific = cultureSpecific != null && cultureSpecific.IsCultureSpecific,
                        Type = new PropertyDefinitionType(PropertyData.Create(clrProperty.PropertyType).GetType()),
                        ClrProperty = clrProperty
                    };
                    contentType.PropertyDefinitions.Add(definition);
                    _definitions.Add(definition.ID, definition);
                }
                _contentTypes.Add(contentType);
            }
        }
    }

    public class LanguageBranch
    {
        public LanguageBranch(string languageId, string name, int sortIndex = 0, bool enabled = true)
        {
            LanguageID = languageId;
            Name = name;
            SortIndex = sortIndex;
            Enabled = enabled;
        }

        public string LanguageID { get; private set; }
        public string Name { get; set; }
        public int SortIndex { get; set; }
        public bool Enabled { get; set; }

        public CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo(LanguageID); }
        }
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
        IList<LanguageBranch> ListAll();
        LanguageBranch Load(string languageId);
        void Save(LanguageBranch languageBranch);
    }

    public class LanguageBranchRepository : ILanguageBranchRepository
    {
        /// <summary>
        /// The list starts empty and holds only what Save adds in this process. EPiServer reads the
        /// site's language branches from its database.
        /// </summary>
        private readonly List<LanguageBranch> _branches = new List<LanguageBranch>();

        public IList<LanguageBranch> ListEnabled()
        {
            lock (_branches)
            {
                return _branches.Where(b => b.Enabled).OrderBy(b => b.SortIndex).ToList();
            }
        }

        public IList<LanguageBranch> ListAll()
        {
            lock (_branches)
            {
                return _branches.OrderBy(b => b.SortIndex).ToList();
            }
        }

        public LanguageBranch Load(string languageId)
        {
            lock (_branches)
            {
                return _branches.FirstOrDefault(b => string.Equals(b.LanguageID, languageId, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Save(LanguageBranch languageBranch)
        {
            lock (_branches)
            {
                _branches.RemoveAll(b => string.Equals(b.LanguageID, languageBranch.LanguageID, StringComparison.OrdinalIgnoreCase));
                _branches.Add(languageBranch);
            }
        }
    }

    /// <summary>
    /// Base of scheduled jobs; the job's work is its static Execute method.
    /// </summary>
    public abstract class ScheduledJob
    {
    }
}
