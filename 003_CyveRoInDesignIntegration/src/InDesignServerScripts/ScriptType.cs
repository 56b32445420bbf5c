/*
 * The languages a layout-server script can be written in.
 */
namespace CyveRo.InDesignIntegration.InDesignServerScripts
{
    public enum ScriptType
    {
        JavaScript,
        AppleScript,
        VbScript
    }
}
