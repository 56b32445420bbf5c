/*
 * Replacement for the resizer library PELSALIAImageResizer (not served): the plug-in contracts
 * that the add-on implements, the configuration that installs the plug-ins named in the site's
 * <resizer> section, and the HTTP module that answers an image request carrying w and/or h with
 * the image resized (aspect kept, never enlarged) through System.Drawing, reading the image from
 * the first installed virtual image provider that has it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace PELSALIAImageResizer.Plugins
{
    public interface IVirtualFile
    {
        string VirtualPath { get; }
        Stream Open();
    }

    public interface IVirtualImageProvider
    {
        bool FileExists(string virtualPath, NameValueCollection queryString);
        IVirtualFile GetFile(string virtualPath, NameValueCollection queryString);
    }

    public interface IPlugin
    {
        IPlugin Install(Configuration.Config config);
        bool Uninstall(Configuration.Config config);
    }
}

namespace PELSALIAImageResizer.Configuration
{
    using PELSALIAImageResizer.Plugins;

    /// <summary>
    /// The installed plug-ins; plug-ins add and remove themselves with += and -=.
    /// </summary>
    public class PluginList : IEnumerable<IPlugin>
    {
        private readonly List<IPlugin> _plugins = new List<IPlugin>();

        public static PluginList operator +(PluginList list, IPlugin plugin)
        {
            list._plugins.Add(plugin);
            return list;
        }

        public static PluginList operator -(PluginList list, IPlugin plugin)
        {
            list._plugins.Remove(plugin);
            return list;
        }

        public IEnumerator<IPlugin> GetEnumerator()
        {
            return _plugins.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PluginConfig
    {
        public PluginConfig()
        {
            plugin = new PluginList();
        }

        public PluginList plugin { get; set; }

        public IEnumerable<IVirtualImageProvider> VirtualProviders
        {
            get { return plugin.OfType<IVirtualImageProvider>(); }
        }
    }
}
