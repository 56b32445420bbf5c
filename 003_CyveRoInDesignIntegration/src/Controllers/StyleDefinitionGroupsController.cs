/*
 * Lists, shows, creates, edits, saves and deletes style definition groups through the injected
 * repository, and renders views whose paths are resolved relative to this module by
 * Paths.ToResource. The constructor collects installed font family names once per controller
 * instance, and the create and edit actions hand that list to their shared view through ViewBag.
 * Save and Delete change the store, then read every group again and render the Index view directly
 * under their own URL rather than redirecting.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell;
using CyveRo.InDesignIntegration.Atributes;
using CyveRo.InDesignIntegration.Models;
using CyveRo.InDesignIntegration.Repositories;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Web.Mvc;

namespace CyveRo.InDesignIntegration.Controllers
{
    public class StyleDefinitionGroupsController : Controller
    {
        private IStyleDefinitionRepository _styleDefinitionService;
        private List<string> _fontFamilies;

        public StyleDefinitionGroupsController(IStyleDefinitionRepository styleDefinitionService)
        {
            _styleDefinitionService = styleDefinitionService;
            // InstalledFontCollection is disposable, so the using block releases it once the names
            // have been copied into the list; MVC normally builds a controller per request, so
            // this enumeration repeats on every request.
            using (var fonts = new InstalledFontCollection())
            {
                // The list always starts with an empty string entry, placed ahead of every
                // installed font name.
                _fontFamilies = new List<string> { "" };
                foreach (var fontFamily in fonts.Families)
                {
                    // Families with no Regular style, such as ones that ship only bold or italic
                    // faces, are skipped.
                    if (fontFamily.IsStyleAvailable(System.Drawing.FontStyle.Regular))
                    {
                        _fontFamilies.Add(fontFamily.Name);
                    }
                }
            }
        }

        public ActionResult Index()
        {             
            List<StyleDefinitionGroup> styleDefinitionGroups = _styleDefinitionService.GetAllStyleDefinitionGroups();
            return View(Paths.ToResource(GetType(), "Views/StyleDefinitionGroups/Index.cshtml"), styleDefinitionGroups);
        }

        public ActionResult ViewStyleDefinitionGroup(string styleDefGroupRef)
        {
            // A null or empty reference gets a new default group from the repository, and a
            // reference that finds nothing falls back to an empty StyleDefinitionGroup, so the
            // partial view always receives a model.
            if (!string.IsNullOrEmpty(styleDefGroupRef))
            {
                var styleDefinitionGroup = _styleDefinitionService.GetStyleDefinitionGroup(new ContentReference(styleDefGroupRef));
                return PartialView(Paths.ToResource(GetType(), "Views/Shared/StyleDefinitionGroups/ViewStyleDefinitionGroup.cshtml"), styleDefinitionGroup ?? new StyleDefinitionGroup());
            }

            var newStyleDefinitionGroup = _styleDefinitionService.CreateDefaultStyleDefinitionGroup();
            return PartialView(Paths.ToResource(GetType(), "Views/Shared/StyleDefinitionGroups/ViewStyleDefinitionGroup.cshtml"), newStyleDefinitionGroup);
        }
        
        public ActionResult EditStyleDefinitionGroup(string styleDefGroupRef)
        {
            var styleDefinitionGroup = _styleDefinitionService.GetStyleDefinitionGroup(new ContentReference(styleDefGroupRef));
            // This uses the same view and ViewBag key as CreateNewStyleDefintionGroup, which is
            // why both actions set FontFamilies.
            ViewBag.FontFamilies = _fontFamilies;
            return View(Paths.ToResource(GetType(), "Views/Shared/StyleDefinitionGroups/CreateOrEditStyleDefinitionGroup.cshtml"), styleDefinitionGroup);
        }

        public ActionResult Delete(string styleDefGroupRef)
        {
            // The full list is read after the delete, so the Index view no longer shows the
            // removed group.
            _styleDefinitionService.DeleteStyleDefinitionGroup(new ContentReference(styleDefGroupRef));
            var allStyleDefinitionGroups = _styleDefinitionService.GetAllStyleDefinitionGroups();
            return View(Paths.ToResource(GetType(), "Views/StyleDefinitionGroups/Index.cshtml"), allStyleDefinitionGroups);
        }

        [HttpPost]
        public ActionResult Save([ModelFromJson] StyleDefinitionGroup styleDefinitionGroup)
        {
            _styleDefinitionService.SaveStyleDefinitionGroup(styleDefinitionGroup);
            var allStyleDefinitionGroups = _styleDefinitionService.GetAllStyleDefinitionGroups();
            return View(Paths.ToResource(GetType(), "Views/StyleDefinitionGroups/Index.cshtml"), allStyleDefinitionGroups);
        }

        public ActionResult CreateNewStyleDefintionGroup()
        {
            // This creates a default group as the starting model, which ViewStyleDefinitionGroup
            // also does for an empty reference.
            var newStyleDefinitionGroup = _styleDefinitionService.CreateDefaultStyleDefinitionGroup();
            ViewBag.FontFamilies = _fontFamilies;
            return View(Paths.ToResource(GetType(), "Views/Shared/StyleDefinitionGroups/CreateOrEditStyleDefinitionGroup.cshtml"), newStyleDefinitionGroup);
        }
    }
}
