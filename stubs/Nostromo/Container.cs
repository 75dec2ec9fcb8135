// Stand-in for the Nostromo MVVM framework (assembly Nostromo), written from this app's callers:
// the start-up settings chain, the container that the app registers its services in and resolves
// them from, and the [Dependency] attribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nostromo.Autofac;
using Nostromo.Interfaces;

namespace Nostromo
{
    /// <summary>Marks a class that is registered under each interface it implements.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyAttribute : Attribute
    {
    }

    /// <summary>Names the view-model that a page is the view of.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewForAttribute : Attribute
    {
        public ViewForAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }

    public static class NostromoApp
    {
        public static Container Container => Container.Default;

        public static NostromoSettings Setup() => new NostromoSettings();
    }

    public class NostromoSettings
    {
        internal readonly List<Assembly> DependencyAssemblies = new List<Assembly>();
        internal readonly List<Assembly> ViewAssemblies = new List<Assembly>();
        internal bool GenericViewActivator;

        public IContainerImplementation IOCImplementation { get; set; }

        /// <summary>Builds the container: the [Dependency] classes and the views found in the given assemblies.</summary>
        public void Init()
        {
            Container.Default = new Container(IOCImplementation ?? new AutofacContainerImplementation());
            foreach (Type type in DependencyAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<DependencyAttribute>() != null))
            {
                foreach (Type contract in type.GetInterfaces())
                {
                    Container.Default.Implementation.Register(contract, type, true);
                }
            }
            if (GenericViewActivator)
            {
                var activator = new GenericPlatformViewActivator(ViewAssemblies.Distinct());
                Container.Default.Implementation.RegisterInstance(typeof(IPlatformViewActivator), activator);
            }
        }
    }

    public static class NostromoSettingsExtensions
    {
        public static NostromoSettings UseGenericPlatformViewActivator(this NostromoSettings settings)
        {
            settings.GenericViewActivator = true;
            return settings;
        }

        public static NostromoSettings RegisterDependenciesInAssemblyOf<T>(this NostromoSettings settings) =>
            settings.RegisterAssemblyDependencies(typeof(T).Assembly);

        public static NostromoSettings RegisterViewsInAssemblyOf<T>(this NostromoSettings settings) =>
            settings.RegisterAssemblyViews(typeof(T).Assembly);

        public static NostromoSettings RegisterAssemblyDependencies(this NostromoSettings settings, Assembly assembly)
        {
            settings.DependencyAssemblies.Add(assembly);
            return settings;
        }

        public static NostromoSettings RegisterAssemblyViews(this NostromoSettings settings, Assembly assembly)
        {
            settings.ViewAssemblies.Add(assembly);
            return settings;
        }
    }

    /// <summary>The app's container. It takes registrations before and after it is first used.</summary>
    public class Container
    {
        public Container(IContainerImplementation implementation)
        {
            Implementation = implementation;
        }

        public static Container Default { get; internal set; }

        public IContainerImplementation Implementation { get; }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type) => Implementation.Resolve(type);

        /// <summary>One shared instance of TImplementation serves TInterface.</summary>
        public void Register<TInterface, TImplementation>() where TImplementation : TInterface =>
            Implementation.Register(typeof(TInterface), typeof(TImplementation), true);

        /// <summary>T serves itself and each interface it implements, shared or made anew at each use.</summary>
        public void Register<T>(bool singleInstance)
        {
            Implementation.Register(typeof(T), typeof(T), singleInstance);
            foreach (Type contract in typeof(T).GetInterfaces())
            {
                Implementation.Register(contract, typeof(T), singleInstance);
            }
        }

        public void Register<T>(T instance) => Implementation.RegisterInstance(typeof(T), instance);
    }
}
