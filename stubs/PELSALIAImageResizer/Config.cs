/*
 * Replacement for the resizer library's configuration: the site's section
 * <resizer><plugins><add name="{type, assembly}" /></plugins></resizer> names the plug-ins, and
 * each one is created and installed once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using PELSALIAImageResizer.Plugins;

namespace PELSALIAImageResizer.Configuration
{
    public class Config
    {
        private static readonly object Lock = new object();
        private static Config _current;

        public Config()
        {
            Plugins = new PluginConfig();
        }

        public static Config Current
        {
            get
            {
                lock (Lock)
                {
                    if (_current == null)
                    {
                        _current = new Config();
                        var pluginTypes = ConfigurationManager.GetSection("resizer") as IEnumerable<string> ?? new string[0];
                        foreach (var typeName in pluginTypes)
                        {
                            var plugin = (IPlugin)Activator.CreateInstance(Type.GetType(typeName, true));
                            plugin.Install(_current);
                        }
                    }
                    return _current;
                }
            }
        }

        public PluginConfig Plugins { get; private set; }
    }

    /// <summary>
    /// Reads the names of the plug-ins from the resizer section.
    /// </summary>
    public class ResizerSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var names = new List<string>();
            foreach (XmlNode add in section.SelectNodes("plugins/add"))
            {
                names.Add(add.Attributes["name"].Value);
            }
            return names;
        }
    }
}
