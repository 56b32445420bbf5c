/*
 * Declares the operations on named text style groups that print templates refer to by content
 * reference. Groups are stored as XML media files in one configured folder, which
 * GetOrCreateStyleDefinitionDirectory supplies. A built-in default group comes from
 * CreateDefaultStyleDefinitionGroup and is used whenever a template has no group or its group
 * cannot be read. GetAllStyleDefinitionGroups lists the default group first, followed by the
 * stored ones.
 */
using System.Collections.Generic;
using EPiServer.Core;
using CyveRo.InDesignIntegration.Models;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IStyleDefinitionRepository
    {
        /// <summary>
        /// Gets the style definition group.
        /// </summary>
        /// <param name="contentReference">The content reference.</param>
        /// <returns></returns>
        StyleDefinitionGroup GetStyleDefinitionGroup(ContentReference contentReference);

        /// <summary>
        /// Saves the style definition group.
        /// </summary>
        /// <param name="styleDefinitionGroup">The style definition group.</param>
        /// <returns></returns>
        bool SaveStyleDefinitionGroup(StyleDefinitionGroup styleDefinitionGroup);

        /// <summary>
        /// Creates the default style definition group.
        /// </summary>
        /// <returns></returns>
        StyleDefinitionGroup CreateDefaultStyleDefinitionGroup();

        /// <summary>
        /// Gets all style definition groups.
        /// </summary>
        /// <returns></returns>
        List<StyleDefinitionGroup> GetAllStyleDefinitionGroups();

        /// <summary>
        /// Gets the or create style definition directory.
        /// </summary>
        /// <returns></returns>
        ContentFolder GetOrCreateStyleDefinitionDirectory();

        /// <summary>
        /// Deletes the style definition group.
        /// </summary>
        /// <param name="contentReference">The content reference.</param>
        /// <returns></returns>
        bool DeleteStyleDefinitionGroup(ContentReference contentReference);
    }
}
