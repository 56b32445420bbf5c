/*
 * Exposes a REST store that turns a stored print template into an HTML preview string. The
 * request's template id is parsed into a Dynamic Data Store identity, and the template is loaded
 * through IPrintTemplateRepository. The template's row and cell layout is then rendered as nested
 * divs with inline sizes. Text styles come from the template's chosen style group, or from the
 * built-in default group when the chosen one cannot be loaded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web.Http;
using EPiServer.Data;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using PELSALIA.Framework.Utils;
using PELSALIA.Framework.Models.Services;
using CyveRo.InDesignIntegration.Controllers;
using CyveRo.InDesignIntegration.Models;
using CyveRo.InDesignIntegration.Repositories;
using CyveRo.InDesignIntegration.Utils;
using CyveRo.Core.Configuration;
using CyveRo.Core.Utils;

namespace CyveRo.InDesignIntegration.Rest
{
    [RestStore("PrintTemplate")]
    public class PrintTemplateStore : RestControllerBase
    {
        [System.Web.Mvc.HttpGet]
        public RestResult Get(string templateId)
        {
            Identity currentId;
            var repo = ServiceLocator.Current.GetInstance<IPrintTemplateRepository>();
            if (Identity.TryParse(templateId, out currentId))
            {
                var printTemplate = repo.GetTemplateDataById(currentId);
                if (printTemplate != null)
                {
                    return Rest(RenderPrintTemplateLayout(printTemplate));
                }
            }

            return Rest(string.Empty);
        }

        /// <summary>
        /// Returns an empty string when the template has no rows. Otherwise it returns a style
        /// block followed by a wrapper div, one div per row and one div per cell.
        /// </summary>
        public static string RenderPrintTemplateLayout(PrintTemplateData printTemplate)
        {
            var styleDefinitionRepository = ServiceLocator.Current.GetInstance<IStyleDefinitionRepository>();

            var layout = new StringBuilder();
            var styleGroup = !string.IsNullOrEmpty(printTemplate.StyleDefinitionGroupId)
                ? styleDefinitionRepository.GetStyleDefinitionGroup(
                    new EPiServer.Core.ContentReference(printTemplate.StyleDefinitionGroupId))
                : null;
            // A null group covers both a template with no group id and a group that failed to
            // load. Either way the default group from the resource file is used.
            if (styleGroup == null)
            {
                styleGroup = styleDefinitionRepository.CreateDefaultStyleDefinitionGroup();
            }

            if (printTemplate.Rows != null && printTemplate.Rows.Any())
            {
                layout.Append(
                    "<style type=\"text/css\">.row{margin:0;padding:0;webkit-box-sizing: border-box;-moz-box-sizing: border-box;box-sizing: border-box;}.row:before, .row:after{content:\" \";display:table;}.row:after{clear:both;}.cell-area{float:left;position:relative;min-height:1px;padding:0;webkit-box-sizing: border-box;-moz-box-sizing: border-box;box-sizing: border-box;}</style>");
                // Padding of half the margin goes on the wrapper and on every cell. Two
                // neighbouring cells therefore leave a full margin between them, for example 10
                // gives 5px on each side.
                layout.Append(string.Format(CultureInfo.InvariantCulture, "<div class=\"row\" style=\"height: 100%;padding:{0}px;\">",
                    printTemplate.Margin / 2f));
                foreach (var row in printTemplate.Rows)
                {
                    // Row height is written as a percentage of the wrapper, taken directly from
                    // row.Height.
                    layout.Append(string.Format(CultureInfo.InvariantCulture, "<div class=\"row row-template-area\" style=\"height: {0}%;\">",
                        row.Height));
                    if (row.Cells != null && row.Cells.Any())
                    {
                        foreach (var cell in row.Cells)
                        {
                            // Width is the cell's width cast to int and taken as twelfths of the
                            // row. For example, 4 gives Math.Round(4 * 100 / 12, 4) = 33.3333%,
                            // and 12 gives 100%.
                            layout.Append(string.Format(CultureInfo.InvariantCulture,
                                "<div style=\"height:{0}%;padding:{1}px;width:{2}%;\" class=\"row cell-area\">",
                                cell.Height, printTemplate.Margin / 2f, Math.Round((int)cell.Width * 100f / 12f, 4)));

                            // The inline style for the cell's text comes from
                            // StyleDefinitionUtils, based on the resolved group and the cell.
                            var style = StyleDefinitionUtils.BuildStyleForColumnLayout(styleGroup, cell);

                            // The box shows the bound property name, or a placeholder telling the
                            // editor where to drop content when no property is assigned.
                            if (!string.IsNullOrEmpty(cell.PropertyName))
                            {
                                layout.Append(string.Format(
                                    "<div class=\"row\" style=\"height: 100%;border: 1px #2980bd solid;padding:15px;overflow:hidden;{0}\">{1}</div>",
                                    style, cell.PropertyName));
                            }
                            else
                            {
                                layout.Append(string.Format(
                                    "<div class=\"row\" style=\"height: 100%;border: 1px #2980bd solid;padding:15px;overflow:hidden;{0}\">{1}</div>",
                                    style, "Drop property content here"));
                            }
                            layout.Append("</div>");
                        }
                    }
                    layout.Append("</div>");
                }
                layout.Append("</div>");
            }
            return layout.ToString();
        }
    }
}
