/*
 * A scheduled job that has parameters: DefinitionsClass (in DefinitionsAssembly) gives the
 * controls that the scheduled-jobs page shows for them.
 */
using EPiServer.PlugIn;

namespace CyveRo.Core.PlugIn
{
    public class ScheduledPlugInWithParametersAttribute : ScheduledPlugInAttribute
    {
        public string DefinitionsClass { get; set; }
        public string DefinitionsAssembly { get; set; }
    }
}
