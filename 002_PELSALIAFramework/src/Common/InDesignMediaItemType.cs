/*
 * Kinds of media tree node, with explicit numbers. Default stands apart at 100.
 */
namespace PELSALIA.Framework.Common
{
    public enum InDesignMediaItemType
    {
        Folder = 0,
        Image = 1,
        Library = 2,
        Project = 3,
        Document = 4,
        DocumentTemplate = 5,
        LibraryFolder = 6,
        DocumentTemplateFolder = 7,
        Default = 100
    }
}
