/*
 * A node of the template tree; a document template also names the script attached to it.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class MediaItemModel : BaseMediaModel
    {
        public string AttachScriptID { get; set; }
    }
}
