// Stand-in for the host's plug-in SDK: the plug-in attribute, the service registry and the
// small container behind it, and the loader that plays the host's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    /// <summary>What the host hands one plug-in: its name and its own content folder.</summary>
    public class PluginContext
    {
        public string Spec { get; set; }

        public string ContentDir { get; set; }
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        void RegisterInstance<T>();
    }

    /// <summary>
    /// Keeps registered instances by type; builds a class by its widest public constructor from
    /// what is registered.
    /// </summary>
    public class Container : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, List<Func<object>>> _registrations = new Dictionary<Type, List<Func<object>>>();

        public event Action<string> Registered = delegate { };

        public void RegisterInstance<T>(T instance) => Add(typeof(T), () => instance, instance?.GetType().FullName);

        public void RegisterInstance<T>()
        {
            var instance = new Lazy<object>(() => Build(typeof(T)));
            Add(typeof(T), () => instance.Value, typeof(T).FullName);
        }

        private void Add(Type type, Func<object> get, string what)
        {
            if (!_registrations.TryGetValue(type, out var list))
                _registrations[type] = list = new List<Func<object>>();
            list.Add(get);
            Registered($"service {type.Name}: {what}");
        }

        public IEnumerable<T> GetAllInstances<T>() =>
            _registrations.TryGetValue(typeof(T), out var list) ? list.Select(get => (T)get()).ToArray() : Array.Empty<T>();

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        public object GetInstance(Type type) => TryResolve(type, out var instance) ? instance : Build(type);

        /// <summary>The instance registered last for the type, if any.</summary>
        private bool TryResolve(Type type, out object instance)
        {
            var registered = _registrations.TryGetValue(type, out var list);
            instance = registered ? list[list.Count - 1]() : null;
            return registered;
        }

        public T Build<T>() => (T)Build(typeof(T));

        public object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"{type.FullName} has no public constructor.");
            var arguments = constructor.GetParameters().Select(p => TryResolve(p.ParameterType, out var argument)
                ? argument
                : throw new InvalidOperationException($"{type.FullName} needs {p.ParameterType.FullName}, which nothing has registered.")).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    /// <summary>
    /// Plays the host: finds the [Plugin] classes of the given assemblies and constructs each
    /// through the container.
    /// </summary>
    public class PluginHost
    {
        public Container Container { get; } = new Container();

        public Registries Registries { get; } = new Registries();

        public GlobalAppSettings Settings { get; } = new GlobalAppSettings();

        /// <summary>Each plug-in's content folder is a folder of this one named after its assembly.</summary>
        public string ContentRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "content");

        public PluginHost()
        {
            Container.RegisterInstance<IServiceRegistry>(Container);
            Container.RegisterInstance<IServiceLocator>(Container);
            Container.RegisterInstance<IObjectBuilder>(Container);
            Container.RegisterInstance<ITranslator>(new Translator());
            Container.RegisterInstance<ITimelineTypeRegistry>(Registries);
            Container.RegisterInstance<ISourceTypeRegistry>(Registries);
            Container.RegisterInstance<ITimelineFactory>(Registries);
            Container.RegisterInstance<ITimelineEntityFactory>(Registries);
            Container.RegisterInstance(Settings);
            Container.RegisterInstance<Finkit.ManicTime.Common.Servers.Repositories.IPE>(new Finkit.ManicTime.Common.Servers.Repositories.PE());
            Container.RegisterInstance(new Finkit.ManicTime.Client.Timelines.Messaging.TimelinesMessageClient());
        }

        public IEnumerable<Type> Load(IEnumerable<Assembly> assemblies, Action<Type, string> registered = null)
        {
            var loaded = new List<Type>();
            foreach (var type in assemblies.SelectMany(Finkit.ManicTime.Common.Win32.COM.MarshalEx.LoadableTypes).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
            {
                Action<string> onRegistered = what => registered?.Invoke(type, what);
                var name = type.Assembly.GetName().Name;
                Container.RegisterInstance(new PluginContext { Spec = name, ContentDir = Path.Combine(ContentRoot, name) });
                Container.Registered += onRegistered;
                Registries.Registered += onRegistered;
                try
                {
                    Container.Build(type);
                    loaded.Add(type);
                }
                catch (TargetInvocationException e)
                {
                    Logging.ApplicationLog.WriteError(e.InnerException);
                }
                catch (InvalidOperationException e)
                {
                    Logging.ApplicationLog.WriteError(e);
                }
                finally
                {
                    Container.Registered -= onRegistered;
                    Registries.Registered -= onRegistered;
                }
            }
            return loaded;
        }
    }
}
