/*
 * Manage Print Layouts: lists the print layouts, creates, edits and deletes them. A layout is for
 * one content type; its rows of cells are bound to that type's properties and styled from a style
 * definition group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Shell;
using CyveRo.InDesignIntegration.Atributes;
using CyveRo.InDesignIntegration.Models;
using CyveRo.InDesignIntegration.Repositories;

namespace CyveRo.InDesignIntegration.Controllers
{
    public class PrintTemplatesController : Controller
    {
        private IPrintTemplateRepository _printTemplateService;
        private IStyleDefinitionRepository _styleDefinitionService;
        private IContentTypeRepository _contentTypeRepository;

        public PrintTemplatesController(IPrintTemplateRepository printTemplateService, IStyleDefinitionRepository styleDefinitionService, IContentTypeRepository contentTypeRepository)
        {
            _printTemplateService = printTemplateService;
            _styleDefinitionService = styleDefinitionService;
            _contentTypeRepository = contentTypeRepository;
        }

        public ActionResult Index()
        {
            return View(Paths.ToResource(GetType(), "Views/PrintTemplates/Index.cshtml"), _printTemplateService.List().ToList());
        }

        public ActionResult CreateNewPrintTemplate()
        {
            return EditView(new PrintTemplateData { Rows = new List<RowTemplateData>() });
        }

        public ActionResult EditPrintTemplate(string templateName)
        {
            return EditView(_printTemplateService.GetPrintTemplateByName(templateName));
        }

        public ActionResult Delete(string templateName)
        {
            var printTemplate = _printTemplateService.GetPrintTemplateByName(templateName);
            if (printTemplate != null)
            {
                _printTemplateService.DeletePrintTemplateData(printTemplate);
                PrintTemplateCache.Reset();
            }
            return View(Paths.ToResource(GetType(), "Views/PrintTemplates/Index.cshtml"), _printTemplateService.List().ToList());
        }

        [HttpPost]
        public ActionResult Save([ModelFromJson] PrintTemplateData printTemplateData)
        {
            _printTemplateService.SavePrintTemplateData(printTemplateData);
            PrintTemplateCache.Reset();
            return View(Paths.ToResource(GetType(), "Views/PrintTemplates/Index.cshtml"), _printTemplateService.List().ToList());
        }

        /// <summary>
        /// The edit form, with the page types and their properties to bind cells to, and the
        /// style definition groups.
        /// </summary>
        private ActionResult EditView(PrintTemplateData printTemplate)
        {
            var pageTypes = _contentTypeRepository.List().Where(t => typeof(PageData).IsAssignableFrom(t.ModelType) && t.ModelType.Assembly != typeof(PageData).Assembly).ToList();
            ViewBag.PageTypes = pageTypes.Select(t => new PageTypeModel(t)).ToList();
            ViewBag.Properties = pageTypes.SelectMany(t => t.PropertyDefinitions).Where(p => p.DisplayEditUI).Select(p => new PropertyModel(p)).ToList();
            ViewBag.StyleDefinitionGroups = _styleDefinitionService.GetAllStyleDefinitionGroups();
            return View(Paths.ToResource(GetType(), "Views/PrintTemplates/CreateOrEditPrintTemplate.cshtml"), printTemplate);
        }
    }
}
