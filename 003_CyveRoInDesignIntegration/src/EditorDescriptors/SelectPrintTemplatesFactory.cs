/*
 * Attaches a dropdown of print templates to string properties marked with the UI hint
 * "SelectPrintTemplates". The editor descriptor points the property at the selection factory and a
 * client editing class. The factory then looks up the content type that owns the property and
 * offers the print templates registered for that type. A blank option always comes first.
 */
using System.Collections.Generic;
using EPiServer;
using CyveRo.InDesignIntegration.Repositories;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using System.Web.Mvc;
using EPiServer.Shell.ObjectEditing;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace CyveRo.InDesignIntegration.EditorDescriptors
{
    [EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "SelectPrintTemplates")]
    public class SelectPrintTemplatesEditorDescriptor : EditorDescriptor
    {
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<System.Attribute> attributes)
        {
            // These are set before base.ModifyMetadata runs, so the base class copies them into
            // the metadata.
            SelectionFactoryType = typeof(SelectPrintTemplatesFactory);
            ClientEditingClass = "printtemplates.selectprinttemplates";
            base.ModifyMetadata(metadata, attributes);
        }
    }

    public class SelectPrintTemplatesFactory : ISelectionFactory
    {
        private IPrintTemplateRepository _printTemplateService;

        /// <summary>
        /// This is an iterator, so its body runs only when the selections are enumerated, and the
        /// repository is resolved again on each enumeration.
        /// </summary>
        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            //resolve _printTemlateService instance here because the class does not support DI need to use service locator to resolve to an instance of repository
            _printTemplateService = ServiceLocator.Current.GetInstance<IPrintTemplateRepository>();

            // ContainerType is the model class that declares the property; Load returns null when
            // no content type matches it.
            ContentType contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(metadata.ContainerType);
            if (contentType != null) 
            {
                // Get all printtemplate available for this type
                var printTemplates = _printTemplateService.GetPrintTemplatesByType(contentType.ID);

                // The empty-value option comes first so the property can be cleared; the else
                // branch yields only this option.
                yield return new SelectItem { Text = " ", Value = "" };

                foreach (var printTemplate in printTemplates)
                {
                    // The stored property value is the template's Id in string form, and the
                    // template name is shown as its label.
                    yield return new SelectItem { Text = printTemplate.TemplateName, Value = printTemplate.Id.ToString() };
                }
            }               
            else
            {
                yield return new SelectItem { Text = " ", Value = "" };
            }
        }

    }
}
