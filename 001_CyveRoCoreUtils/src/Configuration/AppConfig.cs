/*
 * The add-on's settings: the "braranix" section of the site's configuration. Each setting is an
 * attribute of the section named like the property in camel case, e.g.
 * <braranix mainSite="..." cmsIndesignCloudFolder="..." mediaConfiguredSize="1000000" />.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Xml;
using PELSALIA.Framework.Common;
using PELSALIA.Framework.Utils;

namespace CyveRo.Core.Configuration
{
    public class AppConfig : IConfigurationSectionHandler
    {
        /// <summary>
        /// The settings of the site's braranix section
        /// </summary>
        public static AppConfig Instance
        {
            get { return AppConfigUtils.GetConfig<AppConfig>(Constants.Configuration.Name); }
        }

        public string MainSite { get; set; }
        public string CentralService { get; set; }
        public string CmsIndesignCloudFolder { get; set; }
        public string CmsStyleDefinitionGroupFolder { get; set; }
        public string IssueListPageId { get; set; }
        public int MediaConfiguredSize { get; set; }
        public bool AutoPublish { get; set; }
        public string FlippingBookPublisherPath { get; set; }
        public string RecommendationHomeWidgetTemplateId { get; set; }
        public string RecommendationHomeWidgetScriptId { get; set; }
        public string RecommendationProductWidgetTemplateId { get; set; }
        public string RecommendationProductWidgetScriptId { get; set; }
        public string RecommendationCategoryWidgetTemplateId { get; set; }
        public string RecommendationCategoryWidgetScriptId { get; set; }
        public string RecommendationBasketWidgetTemplateId { get; set; }
        public string RecommendationBasketWidgetScriptId { get; set; }
        public string RecommendationCheckoutWidgetTemplateId { get; set; }
        public string RecommendationCheckoutWidgetScriptId { get; set; }
        public string RecommendationOrderWidgetTemplateId { get; set; }
        public string RecommendationOrderWidgetScriptId { get; set; }
        public string RecommendationSearchWidgetTemplateId { get; set; }
        public string RecommendationSearchWidgetScriptId { get; set; }
        public string RecommendationBrandWidgetTemplateId { get; set; }
        public string RecommendationBrandWidgetScriptId { get; set; }
        public string RecommendationAttributeWidgetTemplateId { get; set; }
        public string RecommendationAttributeWidgetScriptId { get; set; }
        public string RecommendationWishlistWidgetTemplateId { get; set; }
        public string RecommendationWishlistWidgetScriptId { get; set; }
        public string RecommendationOtherWidgetTemplateId { get; set; }
        public string RecommendationOtherWidgetScriptId { get; set; }
        public string RecommendationOutputPdfFolderId { get; set; }
        public string RecommendationOutputDocFolderId { get; set; }

        public object Create(object parent, object configContext, XmlNode section)
        {
            var config = new AppConfig();
            foreach (var property in typeof(AppConfig).GetProperties())
            {
                if (!property.CanWrite)
                {
                    continue;
                }
                var attribute = section.Attributes[char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1)];
                if (attribute != null)
                {
                    property.SetValue(config, property.PropertyType == typeof(string)
                        ? attribute.Value
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value));
                }
            }
            return config;
        }
    }
}
