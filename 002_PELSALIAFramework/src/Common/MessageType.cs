/*
 * Result kinds that ResponseContentMessage derives from its error and warning texts.
 */
namespace PELSALIA.Framework.Common
{
    public enum MessageType
    {
        Error,
        Success,
        Warning
    }
}
