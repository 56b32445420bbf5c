/*
 * Named set of style definitions with a content reference id kept as a string and a default flag;
 * the constructor starts an empty list so callers can add to it at once.
 */
using System.Collections.Generic;
using EPiServer.DataAbstraction;
using CyveRo.InDesignIntegration.Repositories;

namespace CyveRo.InDesignIntegration.Models
{
    public class StyleDefinitionGroup
    {
        public string Name { get; set; }
        public string ContentReferenceId { get; set; }
        public List<StyleDefinition> StyleDefinitions { get; set; }

        public bool IsDefault { get; set; }

        public StyleDefinitionGroup()
        {
            StyleDefinitions = new List<StyleDefinition>();
        }

    }
}
