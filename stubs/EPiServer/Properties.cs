/*
 * Stand-in for EPiServer's property model. A content object's Property collection holds one
 * PropertyData per typed property of its class (bound to that CLR property, so reading and writing
 * either one is the same) plus the metadata properties (PageName, PageLink, ...). Setting a value
 * converts text to the property's type, and an empty text clears the property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace EPiServer.Core
{
    using EPiServer.SpecializedProperties;

    public abstract class PropertyData
    {
        private Func<object> _getter;
        private Action<object> _setter;
        private object _value;

        public string Name { get; set; }

        public int PropertyDefinitionID { get; set; }

        public bool IsMetaData { get; set; }

        public bool IsLanguageSpecific { get; set; }

        public bool IsNull
        {
            get { return Value == null; }
        }

        public abstract Type PropertyValueType { get; }

        public virtual object Value
        {
            get { return _getter != null ? _getter() : _value; }
            set
            {
                var converted = Convert(value);
                if (_setter != null)
                {
                    _setter(converted);
                }
                else
                {
                    _value = converted;
                }
            }
        }

        internal void Bind(Func<object> getter, Action<object> setter)
        {
            _getter = getter;
            _setter = setter;
        }

        protected virtual object Convert(object value)
        {
            var text = value as string;
            if (value == null || (text != null && text.Length == 0))
            {
                // A cleared value-type property stores its type's default here (0, false or
                // DateTime.MinValue), so IsNull stays false, unlike EPiServer, where a property
                // without a value gives null and IsNull is true.
                return PropertyValueType.IsValueType ? Activator.CreateInstance(PropertyValueType) : null;
            }
            if (PropertyValueType.IsInstanceOfType(value))
            {
                return value;
            }
            if (text != null)
            {
                if (PropertyValueType == typeof(XhtmlString))
                {
                    return new XhtmlString(text);
                }
                if (PropertyValueType == typeof(Url))
                {
                    return new Url(text);
                }
                if (PropertyValueType == typeof(ContentReference) || PropertyValueType == typeof(PageReference))
                {
                    return new ContentReference(text);
                }
                return TypeDescriptor.GetConverter(PropertyValueType).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            return System.Convert.ChangeType(value, PropertyValueType, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            var value = Value;
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Creates the property type that EPiServer uses for values of the given type.
        /// </summary>
        public static PropertyData Create(Type valueType)
        {
            if (valueType == typeof(string)) return new PropertyLongString();
            if (valueType == typeof(XhtmlString)) return new PropertyXhtmlString();
            if (valueType == typeof(ContentArea)) return new PropertyContentArea();
            if (valueType == typeof(Url)) return new PropertyUrl();
            if (valueType == typeof(PageReference)) return new PropertyPageReference();
            if (valueType == typeof(ContentReference)) return new PropertyContentReference();
            if (valueType == typeof(int)) return new PropertyNumber();
            if (valueType == typeof(bool)) return new PropertyBoolean();
            if (valueType == typeof(DateTime) || valueType == typeof(DateTime?)) return new PropertyDate();
            if (valueType == typeof(double) || valueType == typeof(float)) return new PropertyFloatNumber();
            return new PropertyObject(valueType);
        }
    }

    public class PropertyString : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(string); } }
    }

    public class PropertyLongString : PropertyString
    {
    }



    public class PropertyContentReference : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(ContentReference); } }
    }

    public class PropertyPageReference : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(PageReference); } }
    }

    public class PropertyNumber : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(int); } }
    }

    public class PropertyBoolean : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(bool); } }
    }

    public class PropertyDate : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(DateTime); } }
    }

    public class PropertyFloatNumber : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(double); } }
    }

    public class PropertyObject : PropertyData
    {
        private readonly Type _valueType;

        public PropertyObject(Type valueType)
        {
            _valueType = valueType;
        }

        public override Type PropertyValueType { get { return _valueType; } }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _properties = new List<PropertyData>();

        public int Count
        {
            get { return _properties.Count; }
        }

        public PropertyData this[string name]
        {
            get { return Get(name); }
        }

        public PropertyData Get(string name)
        {
            return _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(PropertyData property)
        {
            _properties.Add(property);
        }

        public bool Contains(string name)
        {
            return Get(name) != null;
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds the collection of a content object: metadata first, then one property for each
        /// property definition of its content type.
        /// </summary>
        internal static PropertyDataCollection For(ContentData content)
        {
            var collection = new PropertyDataCollection();
            // Only these six metadata properties are added in this stub, unlike EPiServer, whose
            // collection also holds others such as PageStartPublish and PageTypeName.
            AddMeta(collection, content, content is PageData ? "PageName" : "Name", typeof(ContentData).GetProperty("Name"));
            AddMeta(collection, content, content is PageData ? "PageLink" : "ContentLink", typeof(ContentData).GetProperty("ContentLink"));
            AddMeta(collection, content, content is PageData ? "PageParentLink" : "ParentLink", typeof(ContentData).GetProperty("ParentLink"));
            AddMeta(collection, content, content is PageData ? "PageGUID" : "ContentGuid", typeof(ContentData).GetProperty("ContentGuid"));
            AddMeta(collection, content, "PageChanged", typeof(ContentData).GetProperty("Changed"));
            AddMeta(collection, content, "PageCreated", typeof(ContentData).GetProperty("Created"));

            var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(content.GetType());
            if (contentType != null)
            {
                foreach (var definition in contentType.PropertyDefinitions)
                {
                    var clrProperty = definition.ClrProperty;
                    var property = PropertyData.Create(clrProperty.PropertyType);
                    property.Name = definition.Name;
                    property.PropertyDefinitionID = definition.ID;
                    property.IsLanguageSpecific = definition.LanguageSpecific;
                    property.Bind(() => clrProperty.GetValue(content), value => clrProperty.SetValue(content, value));
                    collection.Add(property);
                }
            }
            return collection;
        }

        private static void AddMeta(PropertyDataCollection collection, ContentData content, string name, PropertyInfo clrProperty)
        {
            var property = PropertyData.Create(clrProperty.PropertyType);
            property.Name = name;
            property.IsMetaData = true;
            property.Bind(() => clrProperty.GetValue(content), value => clrProperty.SetValue(content, value));
            collection.Add(property);
        }
    }

    public static class PropertyDataExtensions
    {
        /// <summary>
        /// The caption of the property's definition, or null for a property without one.
        /// </summary>
        public static string TranslateDisplayName(this PropertyData property)
        {
            if (property.PropertyDefinitionID <= 0)
            {
                return null;
            }
            var definition = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>().Load(property.PropertyDefinitionID);
            return definition == null ? null : definition.EditCaption;
        }
    }
}

namespace EPiServer.SpecializedProperties
{
    using EPiServer.Core;

    public class PropertyXhtmlString : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(XhtmlString); } }
    }

    public class PropertyContentArea : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(ContentArea); } }
    }

    public class PropertyUrl : PropertyData
    {
        public override Type PropertyValueType { get { return typeof(Url); } }
    }
}
