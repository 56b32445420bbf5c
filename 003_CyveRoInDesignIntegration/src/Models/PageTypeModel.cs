/*
 * Copies a content type's ID, GUID, name and model type string into a plain object.
 */
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using System;
using System.Web;


namespace CyveRo.InDesignIntegration.Models
{
	public class PageTypeModel
	{
	    public int Id { get; set; }
		public Guid Guid { get; set; }
		public string Name { get; set; }
        public string ModelType { get; set; }

		/// <summary>
		/// The values are copied once, so later changes to the content type are not reflected.
		/// </summary>
		public PageTypeModel(ContentType contentType)
		{

		    this.Id = contentType.ID;
            this.Guid = contentType.GUID;
			this.Name = contentType.Name;
            ModelType = contentType.ModelTypeString;
		}

	}
}
