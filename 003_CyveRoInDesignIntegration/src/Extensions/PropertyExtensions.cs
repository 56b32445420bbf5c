/*
 * Decides whether a property may be edited in the current language by loading its definition.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;


namespace CyveRo.InDesignIntegration.Extensions
{
	public static class PropertyExtensions
	{
		public static bool IsEditable(this PropertyData prop, bool isMasterLang)
		{
			PropertyDefinition propertyDefinition = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>().Load(prop.PropertyDefinitionID);
			// A property hidden from the edit UI is never editable; on a non-master language only
			// language-specific properties are.
			return propertyDefinition.DisplayEditUI && (isMasterLang || propertyDefinition.LanguageSpecific);


		}
	}
}
