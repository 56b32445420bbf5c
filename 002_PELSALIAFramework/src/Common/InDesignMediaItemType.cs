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
        Module = 8,
        Content = 9,
        File = 10,
        DocumentFolder = 11,
        FlippingBook = 12,
        PrintPdf = 13,
        PageTemplateFolder = 14,
        ProfileFolder = 15,
        ScriptFolder = 16,
        PageTemplateFile = 17,
        DocumentTemplateFile = 18,
        ScriptFile = 19,
        ProfileFile = 20,
        Default = 100
    }
}
