/*
 * Stand-in for EPiServer's initialization system: the engine registers the services of the given
 * assemblies, then runs every IInitializableModule in [ModuleDependency] order (a module after
 * the modules it names). EPiServer.Web.InitializationModule is the stand-in CMS's own module: it
 * registers the content services and the routes for media, thumbnails and REST stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
        void Preload(string[] parameters);
    }
}

namespace EPiServer.Framework.Initialization
{
    public enum HostType
    {
        Undefined,
        WebApplication,
        TestFramework,
        Service
    }

    public class InitializationEngine
    {
        private readonly List<IInitializableModule> _modules = new List<IInitializableModule>();

        public InitializationEngine(IEnumerable<Assembly> assemblies, HostType hostType)
        {
            Assemblies = assemblies.Distinct().ToList();
            HostType = hostType;
        }

        public HostType HostType { get; private set; }

        public IList<Assembly> Assemblies { get; private set; }

        public IEnumerable<IInitializableModule> Modules
        {
            get { return _modules; }
        }

        public void Initialize()
        {
            // Services come only from scanning each assembly into the container before any module
            // runs; this stub has no IConfigurableModule.ConfigureContainer step, which EPiServer
            // runs on each configurable module before calling Initialize.
            var container = ServiceLocator.Current as ServiceContainer;
            if (container == null)
            {
                container = new ServiceContainer();
                ServiceLocator.SetLocator(container);
            }
            foreach (var assembly in Assemblies)
            {
                container.Scan(assembly);
            }

            foreach (var moduleType in Order(FindModules()))
            {
                var module = (IInitializableModule)Activator.CreateInstance(moduleType);
                module.Initialize(this);
                _modules.Add(module);
            }
        }

        public void Uninitialize()
        {
            foreach (var module in Enumerable.Reverse(_modules))
            {
                module.Uninitialize(this);
            }
            _modules.Clear();
        }

        private IEnumerable<Type> FindModules()
        {
            return Assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IInitializableModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract
                    && (t.IsDefined(typeof(ModuleDependencyAttribute), false) || t.IsDefined(typeof(InitializableModuleAttribute), false)));
        }

        /// <summary>
        /// Orders the modules so that each comes after its dependencies; a dependency that is not
        /// among the found modules is added.
        /// </summary>
        private static List<Type> Order(IEnumerable<Type> modules)
        {
            var ordered = new List<Type>();
            var visiting = new HashSet<Type>();
            Action<Type> visit = null;
            visit = type =>
            {
                if (ordered.Contains(type))
                {
                    return;
                }
                if (!visiting.Add(type))
                {
                    throw new InvalidOperationException("Circular module dependency at " + type.FullName);
                }
                foreach (ModuleDependencyAttribute dependency in type.GetCustomAttributes(typeof(ModuleDependencyAttribute), false))
                {
                    foreach (var dependencyType in dependency.Dependencies)
                    {
                        visit(dependencyType);
                    }
                }
                ordered.Add(type);
            };
            foreach (var module in modules.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                visit(module);
            }
            return ordered;
        }
    }
}
