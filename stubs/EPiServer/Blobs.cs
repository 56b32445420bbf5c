/*
 * Stand-in for EPiServer's blob storage: file blobs under the app-data folder, one folder a
 * container, so that a blob with id epi.fx.blob://default/{container}/{file} is the file
 * {AppData.BasePath}/blobs/{container}/{file}.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace EPiServer.Framework.Configuration
{
    /// <summary>
    /// CreateBlob names each new file with a fresh guid, without dashes, plus the given extension.
    /// OpenWrite creates the container folder and truncates any existing file. The base folder is
    /// App_Data under the application's physical path unless Instance is replaced.
    /// </summary>
    public class AppDataElement
    {
        public string BasePath { get; set; }
    }

    public class EPiServerFrameworkSection
    {
        private static EPiServerFrameworkSection _instance;

        public static EPiServerFrameworkSection Instance
        {
            get
            {
                return _instance ?? (_instance = new EPiServerFrameworkSection
                {
                    AppData = new AppDataElement
                    {
                        BasePath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data")
                    }
                });
            }
            set { _instance = value; }
        }

        public AppDataElement AppData { get; set; }
    }
}

namespace EPiServer.Framework.Blobs
{
    using EPiServer.Framework.Configuration;

    public abstract class Blob
    {
        public const string BlobScheme = "epi.fx.blob";

        protected Blob(Uri id)
        {
            ID = id;
        }

        public Uri ID { get; private set; }

        public abstract Stream OpenRead();

        public abstract Stream OpenWrite();

        public static Uri GetContainerIdentifier(Guid container)
        {
            return new Uri(string.Format("{0}://default/{1:N}", BlobScheme, container));
        }
    }

    public class FileBlob : Blob
    {
        public FileBlob(Uri id, string filePath) : base(id)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }

        public override Stream OpenRead()
        {
            return new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public override Stream OpenWrite()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            return new FileStream(FilePath, FileMode.Create, FileAccess.Write);
        }
    }

    public interface IBlobFactory
    {
        Blob CreateBlob(Uri container, string extension);
        Blob GetBlob(Uri id);
    }

    public class BlobFactory : IBlobFactory
    {
        public static string RootPath
        {
            get { return Path.Combine(EPiServerFrameworkSection.Instance.AppData.BasePath, "blobs"); }
        }

        /// <summary>
        /// A new, empty blob in the container, named with a fresh guid and the extension.
        /// </summary>
        public virtual Blob CreateBlob(Uri container, string extension)
        {
            var id = new Uri(container.ToString().TrimEnd('/') + "/" + Guid.NewGuid().ToString("N") + (extension ?? string.Empty));
            return GetBlob(id);
        }

        public virtual Blob GetBlob(Uri id)
        {
            return new FileBlob(id, RootPath + id.LocalPath);
        }
    }
}
