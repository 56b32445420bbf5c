/*
 * Runs layout scripts on the publishing server whenever content is published on the web host. Each
 * publish event is tried against two paths in turn. The naming-card path is driven by Template and
 * NamingCard URL properties. The catalogue path is driven by a pipe-separated PELSALIATemplate
 * property and a catalogueUrl property. Each path gathers its values and returns quietly when one
 * is missing. It then prefixes content ids with a site name and an underscore, and passes four
 * named arguments to InDesignServerScriptUtils.RunScriptOnInDesignServer.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using log4net;
using PELSALIA.Framework.Utils;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Repositories;
using System;
using System.Collections.Generic;
using CyveRo.InDesignIntegration.Utils;

namespace CyveRo.InDesignIntegration.Initialization
{
    /// <summary>
    ///  HandlingPublishedContent class
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class HandlingPublishedContent : IInitializableModule
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HandlingPublishedContent));

        private IInDesignContentRepository _inDesignContentRepository;
        private IContentRepository _contentRepository;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="context">Instance of InitializationEngine</param>
        public void Initialize(InitializationEngine context)
        {
            // Only the web application host subscribes to publish events, so other host types
            // never run these scripts. The repositories below are still resolved for every host.
            if (context.HostType == HostType.WebApplication)
                DataFactory.Instance.PublishedContent += PublishedContent;
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _inDesignContentRepository = ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
        }

        /// <summary>
        /// Preload
        /// </summary>
        /// <param name="parameters">The parameters</param>
        public void Preload(string[] parameters)
        {

        }

        /// <summary>
        /// Do uninitialize
        /// </summary>
        /// <param name="context">Instance of InitializationEngine</param>
        public void Uninitialize(InitializationEngine context)
        {

        }

        /// <summary>
        /// Handles content that links both a template file and a naming card. Both links must
        /// resolve to content ids, and the template must load as IdTemplateFile. Its script
        /// setting, combined with the current site id, must split into exactly three parts. Any
        /// failed step returns without running a script.
        /// </summary>
        private void DoCMSNamingCardScript(object sender, ContentEventArgs e)
        {
            // Id of the published content itself, later sent as argContentID.
            string contentId = e.Content.ContentLink.ID.ToString();
            string templateContentId = string.Empty;
            string templateFilePath = string.Empty;
            string namingCardContentId = string.Empty;
            string runningScriptName = string.Empty;
            // Listing all properties on the content
            foreach (var property in e.Content.Property)
            {
                var valObj = property.Value;
                // CMS folder structure
                if (property.Name == "Template" && valObj != null)
                {
                    // The property holds a URL; routing it back through UrlResolver yields the
                    // linked content, whose numeric id is kept as a string.
                    var urlBuilder = new UrlBuilder(property.Value.ToString());
                    var referenced = UrlResolver.Current.Route(urlBuilder);
                    templateContentId = referenced == null ? string.Empty : referenced.ContentLink.ID.ToString();
                }
                if (property.Name == "NamingCard" && valObj != null)
                {
                    var urlBuilder = new UrlBuilder(property.Value.ToString());
                    var referenced = UrlResolver.Current.Route(urlBuilder);
                    namingCardContentId = referenced == null ? string.Empty : referenced.ContentLink.ID.ToString();
                }
            }
            if (string.IsNullOrEmpty(templateContentId) || string.IsNullOrEmpty(namingCardContentId))
            {
                return;
            }
            // A template reference that is not an IdTemplateFile gives null here and ends the
            // handler.
            var templateFile = _contentRepository.Get<IContent>(new ContentReference(templateContentId)) as IdTemplateFile;
            if (templateFile != null)
            {
                templateFilePath = EPiServer.Web.Routing.UrlResolver.Current.GetUrl(templateFile.ContentLink);
                runningScriptName = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), templateFile.RunningScriptNameFromInDesignDesktop);
            }
            else
            {
                return;
            }

            if (string.IsNullOrEmpty(runningScriptName))
            {
                return;
            }
            // Example: on a site named Main with template 42, naming card 57 and published content
            // 90, the values become Main_42, Main_57 and Main_90.
            templateContentId = SiteDefinition.Current.Name + "_" + templateContentId;
            namingCardContentId = SiteDefinition.Current.Name + "_" + namingCardContentId;
            contentId = SiteDefinition.Current.Name + "_" + contentId;
            string scriptId = string.Empty;
            string scriptName = string.Empty;
            string scriptUrl = string.Empty;
            // The combined script setting must hold three parts separated by #.#.: the script id,
            // the script name and the script URL. Any other count runs nothing.
            string[] scriptInfo = runningScriptName.Split(new[] { "#.#." }, StringSplitOptions.None);
            if (scriptInfo.Length == 3)
            {
                scriptId = scriptInfo[0];
                scriptName = scriptInfo[1];
                scriptUrl = scriptInfo[2];
                Dictionary<string, string> arguments = new Dictionary<string, string>();
                arguments.Add("argTemplateContentID", templateContentId);
                arguments.Add("argTemplateUrl", templateFilePath);
                arguments.Add("argContentID", contentId);
                arguments.Add("argPrintFileId", namingCardContentId);
                InDesignServerScriptUtils.RunScriptOnInDesignServer(scriptId, scriptName, scriptUrl, arguments);
            }
        }


        /// <summary>
        /// Handles content whose PELSALIATemplate property holds seven pipe-separated fields: website
        /// id, template file id, a third field this path ignores, template URL, script id, script
        /// name and script URL. The template id and script id are prefixed with the website id
        /// taken from that string. The published content id and catalogue id
        /// are prefixed with the current site name instead.
        /// </summary>
        private void DoCatalogueScript(object sender, ContentEventArgs e)
        {
            string websiteid = string.Empty;
            string contentId = e.Content.ContentLink.ID.ToString();
            string selectedTemplateFileId = string.Empty;
            string templateFilePath = string.Empty;
            string catalogueContentId = string.Empty;
            string scriptId = string.Empty;
            string scriptName = string.Empty;
            string scriptUrl = string.Empty;
            // Listing all properties on the content
            foreach (var property in e.Content.Property)
            {
                var valObj = property.Value;
                if (property.Name == "PELSALIATemplate" && valObj != null)
                {
                    string propertyTemplate = property.Value.ToString();
                    string[] templateInfo = propertyTemplate.Split('|');
                    // A value with any other field count leaves every script value empty, so the
                    // checks below return before running.
                    if (templateInfo.Length == 7)
                    {
                        websiteid = templateInfo[0];
                        selectedTemplateFileId = websiteid + "_" + templateInfo[1];
                        templateFilePath = templateInfo[3];

                        scriptId = websiteid + "_" + templateInfo[4];
                        scriptName = templateInfo[5];
                        scriptUrl = templateInfo[6];

                    }
                }
                // CMS folder structure
                if (property.Name == "catalogueUrl" && valObj != null)
                {
                    var urlBuilder = new UrlBuilder(property.Value.ToString());
                    var referenced = UrlResolver.Current.Route(urlBuilder);
                    // Resolved the same way as the naming-card links, then prefixed at once, e.g.
                    // Main_57 for content 57 on a site named Main.
                    catalogueContentId = referenced == null ? string.Empty : SiteDefinition.Current.Name + "_" + referenced.ContentLink.ID.ToString();
                }
            }
            if (string.IsNullOrEmpty(selectedTemplateFileId) || string.IsNullOrEmpty(catalogueContentId))
            {
                return;
            }

            if (string.IsNullOrEmpty(scriptId))
            {
                return;
            }
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            arguments.Add("argTemplateContentID", selectedTemplateFileId);
            arguments.Add("argTemplateUrl", templateFilePath);
            arguments.Add("argContentID", SiteDefinition.Current.Name + "_" + contentId);
            arguments.Add("argPrintFileId", catalogueContentId);
            InDesignServerScriptUtils.RunScriptOnInDesignServer(scriptId,
                scriptName, scriptUrl, arguments);
        }

        /// <summary>
        /// Both handlers share one try, so an exception in the naming-card path also skips the
        /// catalogue path. Any exception is logged here and doesn't propagate to the code that
        /// raised the publish event.
        /// </summary>
        private void PublishedContent(object sender, ContentEventArgs e)
        {
            try
            {
                DoCMSNamingCardScript(sender, e);
                DoCatalogueScript(sender, e);

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
