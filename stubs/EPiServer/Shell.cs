/*
 * Stand-in for EPiServer's shell: module resource paths, menus from the menu providers, editor
 * descriptors and selection factories, REST stores, localization with fallbacks, settings, the
 * object cache and plug-in descriptors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>
        /// The virtual path of a file of the module that holds the type: the module's folder is
        /// ~/modules/{assembly name}/.
        /// </summary>
        public static string ToResource(Type moduleType, string moduleRelativeResourcePath)
        {
            // The module folder comes from the assembly name alone, with no lookup of a registered
            // module, unlike EPiServer, which resolves the path through the shell module the type
            // belongs to.
            return "~/modules/" + moduleType.Assembly.GetName().Name + "/" + (moduleRelativeResourcePath ?? string.Empty).TrimStart('/');
        }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ShellModule
    {
        public ShellModule(string name, string routeBasePath, string resourceBasePath)
        {
            Name = name;
            RouteBasePath = routeBasePath;
            ResourceBasePath = resourceBasePath;
        }

        public string Name { get; private set; }
        public string RouteBasePath { get; private set; }
        public string ResourceBasePath { get; private set; }
    }
}

namespace EPiServer.Configuration
{
    public class Settings
    {
        public static Settings Instance { get; set; } = new Settings();

        public Uri UIUrl { get; set; } = new Uri("~/EPiServer/", UriKind.Relative);
    }
}

namespace EPiServer
{
    /// <summary>
    /// The site's object cache.
    /// </summary>
    public static class CacheManager
    {
        private static readonly ConcurrentDictionary<string, object> Cache = new ConcurrentDictionary<string, object>();

        public static object Get(string key)
        {
            object value;
            return Cache.TryGetValue(key, out value) ? value : null;
        }

        public static void Insert(string key, object value)
        {
            // Entries stay until Remove is called or the process ends, because this stub sets no
            // expiry, dependency or eviction. EPiServer's cache can drop entries on its own.
            Cache[key] = value;
        }

        public static void Remove(string key)
        {
            object value;
            Cache.TryRemove(key, out value);
        }
    }
}

namespace EPiServer.Framework.Localization
{
    public abstract class LocalizationService
    {
        public abstract string GetString(string resourceKey, string fallback);

        public string GetString(string resourceKey)
        {
            return GetString(resourceKey, resourceKey);
        }
    }

    /// <summary>
    /// The stand-in has no language resources: every text is its fallback.
    /// </summary>
    public class FallbackLocalizationService : LocalizationService
    {
        public override string GetString(string resourceKey, string fallback)
        {
            return fallback;
        }
    }
}

namespace EPiServer.Shell.Navigation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute
    {
    }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    public abstract class MenuItem
    {
        protected MenuItem(string text, string path, string url)
        {
            Text = text;
            Path = path;
            Url = url;
            IsAvailable = request => true;
        }

        public string Text { get; set; }
        public string Path { get; set; }
        public string Url { get; set; }
        public int SortIndex { get; set; }
        public Func<RequestContext, bool> IsAvailable { get; set; }
    }

    public class SectionMenuItem : MenuItem
    {
        public SectionMenuItem(string text, string path) : base(text, path, null)
        {
        }
    }

    public class UrlMenuItem : MenuItem
    {
        public UrlMenuItem(string text, string path, string url) : base(text, path, url)
        {
        }
    }

    /// <summary>
    /// Collects the menu items of every [MenuProvider] that are available to the request.
    /// </summary>
    public class MenuAssembler
    {
        private readonly IEnumerable<Assembly> _assemblies;

        public MenuAssembler(IEnumerable<Assembly> assemblies)
        {
            _assemblies = assemblies;
        }

        public IEnumerable<MenuItem> GetMenuItems(RequestContext requestContext)
        {
            return _assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(MenuProviderAttribute), false) && typeof(IMenuProvider).IsAssignableFrom(t))
                .SelectMany(t => ((IMenuProvider)ServiceLocator.Current.GetInstance(t)).GetMenuItems())
                .Where(item => item.IsAvailable(requestContext))
                .OrderBy(item => item.Path, StringComparer.Ordinal)
                .ToList();
        }
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    public interface ISelectItem
    {
        string Text { get; }
        object Value { get; }
    }

    public class SelectItem : ISelectItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public interface ISelectionFactory
    {
        IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata);
    }

    /// <summary>
    /// What an editor knows of the property it edits.
    /// </summary>
    public class ExtendedMetadata
    {
        public ExtendedMetadata(Type containerType, string propertyName, Type modelType)
        {
            ContainerType = containerType;
            PropertyName = propertyName;
            ModelType = modelType;
            EditorConfiguration = new Dictionary<string, object>();
        }

        public Type ContainerType { get; private set; }
        public string PropertyName { get; private set; }
        public Type ModelType { get; private set; }
        public object Model { get; set; }
        public string ClientEditingClass { get; set; }
        public Type SelectionFactoryType { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; private set; }
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public string UIHint { get; set; }
    }

    public class EditorDescriptor
    {
        public Type SelectionFactoryType { get; set; }
        public string ClientEditingClass { get; set; }

        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            metadata.ClientEditingClass = ClientEditingClass;
            metadata.SelectionFactoryType = SelectionFactoryType;
        }
    }

    /// <summary>
    /// The editor descriptors found through [EditorDescriptorRegistration].
    /// </summary>
    public class EditorDescriptorRegistry
    {
        private readonly List<Tuple<EditorDescriptorRegistrationAttribute, Type>> _registrations;

        public EditorDescriptorRegistry(IEnumerable<Assembly> assemblies)
        {
            _registrations = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(EditorDescriptor).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes(typeof(EditorDescriptorRegistrationAttribute), false)
                    .Cast<EditorDescriptorRegistrationAttribute>().Select(a => Tuple.Create(a, t)))
                .ToList();
        }

        /// <summary>
        /// The metadata of a property, as the descriptor registered for its type and UI hint
        /// leaves it; null when none is registered.
        /// </summary>
        public ExtendedMetadata GetMetadata(Type containerType, PropertyInfo property, string uiHint)
        {
            var registration = _registrations.FirstOrDefault(r => r.Item1.TargetType == property.PropertyType
                && string.Equals(r.Item1.UIHint, uiHint, StringComparison.OrdinalIgnoreCase));
            if (registration == null)
            {
                return null;
            }
            var metadata = new ExtendedMetadata(containerType, property.Name, property.PropertyType);
            var descriptor = (EditorDescriptor)Activator.CreateInstance(registration.Item2);
            descriptor.ModifyMetadata(metadata, property.GetCustomAttributes().ToList());
            return metadata;
        }

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            if (metadata == null || metadata.SelectionFactoryType == null)
            {
                return new List<ISelectItem>();
            }
            var factory = (ISelectionFactory)ServiceLocator.Current.GetInstance(metadata.SelectionFactoryType);
            return factory.GetSelections(metadata).ToList();
        }
    }
}

namespace EPiServer.Shell.Services.Rest
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RestStoreAttribute : Attribute
    {
        public RestStoreAttribute(string storeName)
        {
            StoreName = storeName;
        }

        public string StoreName { get; private set; }
    }

    public class RestResult : ActionResult
    {
        public object Data { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = "application/json";
            response.Write(JsonConvert.SerializeObject(Data));
        }
    }

    public abstract class RestControllerBase : Controller
    {
        protected virtual RestResult Rest(object data)
        {
            return new RestResult { Data = data };
        }
    }

    /// <summary>
    /// Routes {UI url}stores/{store name}/{id} to the [RestStore] controller of that name; the
    /// action is the request's HTTP method (Get, Post, Put, Delete).
    /// </summary>
    public class RestStoreRegistry : IRouteHandler
    {
        private readonly Dictionary<string, Type> _stores;

        private RestStoreRegistry(Dictionary<string, Type> stores)
        {
            _stores = stores;
        }

        public static void MapRoutes(RouteCollection routes, IEnumerable<Assembly> assemblies)
        {
            var stores = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(RestControllerBase).IsAssignableFrom(t) && t.IsDefined(typeof(RestStoreAttribute), false))
                .ToDictionary(t => ((RestStoreAttribute)t.GetCustomAttribute(typeof(RestStoreAttribute))).StoreName, t => t, StringComparer.OrdinalIgnoreCase);
            var uiUrl = EPiServer.Configuration.Settings.Instance.UIUrl.OriginalString.TrimStart('~', '/');
            routes.Add("EPiServerRestStores", new Route(uiUrl + "stores/{storeName}/{id}", new RouteValueDictionary { { "id", UrlParameter.Optional } }, new RestStoreRegistry(stores)));
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            Type storeType;
            if (!_stores.TryGetValue((string)requestContext.RouteData.Values["storeName"], out storeType))
            {
                throw new HttpException(404, "No such store");
            }
            var method = requestContext.HttpContext.Request.HttpMethod;
            requestContext.RouteData.Values["action"] = method.Substring(0, 1) + method.Substring(1).ToLowerInvariant();
            requestContext.RouteData.Values["controller"] = storeType.Name;
            return new StoreHandler(requestContext, storeType);
        }

        private class StoreHandler : IHttpHandler
        {
            private readonly RequestContext _requestContext;
            private readonly Type _storeType;

            public StoreHandler(RequestContext requestContext, Type storeType)
            {
                _requestContext = requestContext;
                _storeType = storeType;
            }

            public bool IsReusable
            {
                get { return false; }
            }

            public void ProcessRequest(HttpContext context)
            {
                var controller = (IController)ServiceLocator.Current.GetInstance(_storeType);
                controller.Execute(_requestContext);
            }
        }
    }
}

namespace EPiServer.PlugIn
{
    public class PlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : PlugInAttribute
    {
        public bool InitialTime { get; set; }
        public bool DefaultEnabled { get; set; }
    }

    /// <summary>
    /// A plug-in class with the id the site knows it by; ids are given in the order the classes
    /// are first asked for and stay the same for the life of the process.
    /// </summary>
    public class PlugInDescriptor
    {
        private static readonly ConcurrentDictionary<Type, PlugInDescriptor> Descriptors = new ConcurrentDictionary<Type, PlugInDescriptor>();
        private static int _lastId;

        private PlugInDescriptor(Type pluginType)
        {
            PlugInType = pluginType;
            // Ids are counted from 1 in each process, in the order the types are first loaded. In
            // EPiServer a plug-in's id is stored in the database and kept across restarts.
            ID = System.Threading.Interlocked.Increment(ref _lastId);
        }

        public int ID { get; private set; }

        public Type PlugInType { get; private set; }

        public static PlugInDescriptor Load(Type pluginType)
        {
            return Descriptors.GetOrAdd(pluginType, t => new PlugInDescriptor(t));
        }

        public T GetAttribute<T>() where T : PlugInAttribute
        {
            return (T)PlugInType.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }
    }
}
