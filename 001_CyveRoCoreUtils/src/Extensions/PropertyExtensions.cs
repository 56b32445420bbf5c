/*
 * Which content properties the printing channel handles: those whose property on the content
 * class carries [PrintingProperty], of a type the layout plug-in supports.
 */
using System;
using System.Reflection;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using CyveRo.Core.Attributes;

namespace CyveRo.Core.Extensions
{
    public static class PropertyExtensions
    {
        public static bool IsPrintingChannelProperty(this PropertyData property, out PrintingPropertyAttribute printingProperty)
        {
            printingProperty = null;
            if (property.PropertyDefinitionID <= 0)
            {
                return false;
            }
            var definition = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>().Load(property.PropertyDefinitionID);
            return definition != null && definition.IsPrintingChannelProperty(out printingProperty);
        }

        public static bool IsPrintingChannelProperty(this PropertyDefinition definition, out PrintingPropertyAttribute printingProperty)
        {
            var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(definition.ContentTypeID);
            var clrProperty = contentType == null ? null : contentType.ModelType.GetProperty(definition.Name);
            printingProperty = clrProperty == null ? null : clrProperty.GetCustomAttribute<PrintingPropertyAttribute>(true);
            return printingProperty != null;
        }

        /// <summary>
        /// Texts, rich texts, links, content references and content areas.
        /// </summary>
        public static bool IsSupportedPropertyType(this PropertyData property)
        {
            var type = property.PropertyValueType;
            return type == typeof(string) || type == typeof(XhtmlString) || type == typeof(Url)
                || typeof(ContentReference).IsAssignableFrom(type) || type == typeof(ContentArea);
        }
    }
}
