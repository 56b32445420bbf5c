/*
 * Lists media item kinds, numbered implicitly from zero through five.
 */
namespace PELSALIA.Framework.Models.Services
{
    public enum InDesignMediaItemType
    {
        Folder,
        Image,
        Library,
        Project,
        Module, 
        DocumentTemplate,

        /// <summary>
        /// Explicit value leaves six through nine unused by any member.
        /// </summary>
        Default = 10
    }
}
