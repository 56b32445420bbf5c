/*
 * What an image file variant is meant for.
 */
namespace CyveRo.Core.Common
{
    public enum ImageFileUsingFor
    {
        Web,
        Print
    }
}
