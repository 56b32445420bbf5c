/*
 * Declares the shell module and a menu provider that adds a "Print Templates" section to the
 * global menu, with links to print layouts and style definitions. The link URLs are built from
 * RootUIUrl, the same root that the routing initialization maps to the two controllers. Entries
 * appear only for admins or users with path access to that root.
 */
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Framework.Localization;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Routing;
using IMenuProvider = EPiServer.Shell.Navigation.IMenuProvider;
using MenuItem = EPiServer.Shell.Navigation.MenuItem;
using SectionMenuItem = EPiServer.Shell.Navigation.SectionMenuItem;
using UrlMenuItem = EPiServer.Shell.Navigation.UrlMenuItem;

namespace CyveRo.InDesignIntegration
{
    /// <summary>
    /// The constructor only passes its arguments on to ShellModule.
    /// </summary>
    public class PrintTemplatesModule : ShellModule
    {
        public PrintTemplatesModule(string name, string routeBasePath, string resourceBasePath)
            : base(name, routeBasePath, resourceBasePath)
        {
        }
    }

    [MenuProvider]
    public class PrintTemplatesMenuProviders : IMenuProvider
    {
        LocalizationService _localizationService;

        public PrintTemplatesMenuProviders(LocalizationService localizationService) {
            _localizationService = localizationService;
        }
        
        /// <summary>
        /// "~/EPiServer/" becomes "EPiServer/Print.Template.System/". Leading "~" and "/" are
        /// trimmed because ASP.NET route URLs cannot start with them, and the menu links add "/"
        /// back themselves.
        /// </summary>
        public static string RootUIUrl { get
        {
            var UIRootPath = Settings.Instance.UIUrl.OriginalString;
            var toTrim = UIRootPath.TrimStart(new char[] { '~' });
            toTrim = toTrim.TrimStart(new char[] { '/' });
            UIRootPath = toTrim.TrimEnd(new char[] { '/' });
            UIRootPath += "/Print.Template.System/";
            return UIRootPath;
            }
        }

        public IEnumerable<MenuItem> GetMenuItems()
        {
            
            
            // The two URL items below have paths under "/global/printtemplates", so they appear
            // inside this section; the second GetString argument is the text used when the key has
            // no translation.
            var globalMenuItem = new SectionMenuItem(_localizationService.GetString("/printtemplatesdashboard/menus/mainmenu", "Print Templates"), "/global/printtemplates") { SortIndex = 999 };
           
            var templatesMenuItem = new UrlMenuItem(_localizationService.GetString("/printtemplatesdashboard/menus/ManagePrintLayouts", "Manage Print Layouts"), "/global/printtemplates/manageprintlayouts", "/" + RootUIUrl + "PrintTemplates")
            {
                IsAvailable = request => IsTemplateEditor
            };

            var styleDefinitionsMenuItem = new UrlMenuItem(_localizationService.GetString("/printtemplatesdashboard/menus/ManageStyleDefinitions", "Manage Style Definitions"), "/global/printtemplates/managestyledefinitions", "/" + RootUIUrl + "StyleDefinitionGroups")
            {
                IsAvailable = request => IsTemplateEditor
            };

            var navigationItems = new List<MenuItem>();
            // All three items are returned together or not at all, depending on the user who is
            // current when this method runs.
            if (IsTemplateEditor)
            {
                navigationItems.Add(globalMenuItem);
                navigationItems.Add(templatesMenuItem);
                navigationItems.Add(styleDefinitionsMenuItem);
            }            
            return navigationItems;

        }

        private bool IsTemplateEditor
        {
            get
            {
                // HasPathAccess is checked against the root path without its leading slash, in the
                // same form the routes use.
                return EPiServer.Security.PrincipalInfo.HasAdminAccess || EPiServer.Security.PrincipalInfo.Current.HasPathAccess(PrintTemplatesMenuProviders.RootUIUrl);
            }
        }

    }
}
