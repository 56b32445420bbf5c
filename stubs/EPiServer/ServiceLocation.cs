/*
 * Stand-in for EPiServer's service location: a small container that the initialization engine
 * fills from [ServiceConfiguration] attributes (honouring FactoryMember and Lifecycle) and from
 * the stand-in's own services. Types that are not registered but are concrete classes are built
 * through their widest public constructor, its parameters resolved from the container.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope
    {
        Transient,
        Singleton,
        HttpContext,
        Hybrid
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute()
        {
        }

        public ServiceConfigurationAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; set; }
        public ServiceInstanceScope Lifecycle { get; set; }
        public string FactoryMember { get; set; }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IServiceLocator : IServiceProvider
    {
        TService GetInstance<TService>();
        object GetInstance(Type serviceType);
        bool TryGetExistingInstance(Type serviceType, out object instance);
    }

    public class ServiceContainer : IServiceLocator
    {
        private readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        public void Register(Type serviceType, Func<object> factory, bool singleton = true)
        {
            if (singleton)
            {
                var lazy = new Lazy<object>(factory);
                _factories[serviceType] = () => lazy.Value;
            }
            else
            {
                _factories[serviceType] = factory;
            }
        }

        public void RegisterInstance<TService>(TService instance)
        {
            _factories[typeof(TService)] = () => instance;
        }

        /// <summary>
        /// Registers every class of the assembly that carries [ServiceConfiguration].
        /// </summary>
        public void Scan(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (ServiceConfigurationAttribute attribute in type.GetCustomAttributes(typeof(ServiceConfigurationAttribute), false))
                {
                    var implementation = type;
                    Func<object> factory;
                    if (!string.IsNullOrEmpty(attribute.FactoryMember))
                    {
                        var member = implementation.GetMember(attribute.FactoryMember, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).FirstOrDefault();
                        if (member is PropertyInfo property)
                        {
                            factory = () => property.GetValue(null);
                        }
                        else if (member is MethodInfo method)
                        {
                            factory = () => method.Invoke(null, null);
                        }
                        else
                        {
                            throw new ActivationException("Factory member " + attribute.FactoryMember + " not found on " + type.FullName);
                        }
                    }
                    else
                    {
                        factory = () => Create(implementation);
                    }
                    // Every lifecycle other than Transient, including HttpContext and Hybrid, is
                    // registered in this stub as one lazily built instance for the container's
                    // lifetime. EPiServer, unlike this stub, keeps one instance per HTTP request
                    // for HttpContext scope.
                    Register(attribute.ServiceType ?? type, factory, attribute.Lifecycle != ServiceInstanceScope.Transient);
                }
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService));
        }

        public object GetInstance(Type serviceType)
        {
            Func<object> factory;
            if (_factories.TryGetValue(serviceType, out factory))
            {
                return factory();
            }
            if (serviceType.IsClass && !serviceType.IsAbstract)
            {
                return Create(serviceType);
            }
            throw new ActivationException("No service is registered for " + serviceType.FullName);
        }

        public object GetService(Type serviceType)
        {
            return CanResolve(serviceType) ? GetInstance(serviceType) : null;
        }

        public bool TryGetExistingInstance(Type serviceType, out object instance)
        {
            Func<object> factory;
            instance = _factories.TryGetValue(serviceType, out factory) ? factory() : null;
            return instance != null;
        }

        private bool CanResolve(Type serviceType)
        {
            return _factories.ContainsKey(serviceType) || (serviceType.IsClass && !serviceType.IsAbstract && !serviceType.IsGenericTypeDefinition);
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                return Activator.CreateInstance(type);
            }
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; } = new ServiceContainer();

        public static void SetLocator(IServiceLocator locator)
        {
            Current = locator;
        }
    }
}
