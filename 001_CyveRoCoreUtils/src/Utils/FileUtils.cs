/*
 * File helpers for media.
 */
using System.IO;
using EPiServer.Core;

namespace CyveRo.Core.Utils
{
    public class FileUtils
    {
        /// <summary>
        /// Writes the binary data of the media to a file on disk, replacing any file of that name.
        /// </summary>
        public static void CopyMediaFileToPhysicalFile(string filePath, MediaData mediaFile)
        {
            using (var source = mediaFile.BinaryData.OpenRead())
            using (var target = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                source.CopyTo(target);
            }
        }
    }
}
