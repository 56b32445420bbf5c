/*
 * Flattens a property definition into a plain object, adding the name of the content type that
 * owns it.
 */
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using System;

namespace CyveRo.InDesignIntegration.Models
{
	public class PropertyModel
	{
		public int Id { get; set; }
		public int ContentTypeId { get; set; }
        public string ContentTypeName { get; set; }

		public string Name { get; set; }

		public string EditCaption { get; set; }

		public string Description { get; set; }

		public string TypeName { get; set; }


		public PropertyModel(PropertyDefinition propertyDefinition)
		{
			var contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();


            Id = propertyDefinition.ID;
            ContentTypeId = propertyDefinition.ContentTypeID;
            // Each constructed model makes its own content type repository lookup to fill in this
            // name.
            ContentTypeName = contentTypeRepository.Load(propertyDefinition.ContentTypeID).Name;
            Name = propertyDefinition.Name;
            EditCaption = propertyDefinition.EditCaption;
            // Description is filled from the definition's HelpText.
            Description = propertyDefinition.HelpText;
            TypeName = propertyDefinition.Type.Name;

		}
	}
}
