// Stand-in for the Nostromo MVVM framework (assembly Nostromo), written from this app's callers:
// building view-models and finding, by [ViewFor], the view of a view-model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nostromo.Interfaces;
using ReactiveUI;
using Xamarin.Forms;

namespace Nostromo
{
    public static class Build
    {
        /// <summary>Makes the view-model and lets it load its commands.</summary>
        public static T ViewModel<T>(Func<T> create)
        {
            T viewModel = create();
            (viewModel as IPageViewModel)?.Load();
            return viewModel;
        }

        /// <summary>Makes the view of the view-model and ties the view's appearing and disappearing to it.</summary>
        public static TPage View<TPage>(object viewModel) where TPage : class
        {
            Type viewType = Container.Default.Resolve<IPlatformViewActivator>().GetViewTypeForModel(viewModel.GetType());
            var view = (TPage)Activator.CreateInstance(viewType);
            if (view is Page page && viewModel is IPageViewModel pageViewModel)
            {
                page.Appearing += async (sender, e) => await pageViewModel.Appearing();
                page.Disappearing += async (sender, e) => await pageViewModel.Disappearing();
            }
            return view;
        }
    }

    /// <summary>Finds views by the [ViewFor] attribute, walking up the view-model's base types.</summary>
    public class GenericPlatformViewActivator : IPlatformViewActivator
    {
        private readonly Dictionary<Type, Type> views;

        public GenericPlatformViewActivator(IEnumerable<Assembly> assemblies)
        {
            views = assemblies.SelectMany(a => a.GetTypes())
                .Select(t => new { View = t, For = t.GetCustomAttribute<ViewForAttribute>() })
                .Where(v => v.For != null)
                .GroupBy(v => v.For.ViewModelType)
                .ToDictionary(g => g.Key, g => g.First().View);
        }

        public Type GetViewTypeForModel(Type viewModelType)
        {
            for (Type type = viewModelType; type != null; type = type.BaseType)
            {
                if (views.TryGetValue(type, out Type view))
                {
                    return view;
                }
            }
            throw new InvalidOperationException($"No view is registered for {viewModelType.FullName}");
        }
    }

    /// <summary>The base of the framework's view-models.</summary>
    public abstract class ViewModel : ReactiveObject, IPageViewModel
    {
        public IPageNavigator Navigator { get; set; }

        public virtual void Load()
        {
        }

        public virtual System.Threading.Tasks.Task Appearing() => System.Threading.Tasks.Task.CompletedTask;

        public virtual System.Threading.Tasks.Task Disappearing() => System.Threading.Tasks.Task.CompletedTask;
    }
}

namespace Nostromo.Data.Settings
{
    /// <summary>The language of the app's strings, which the app's catalog reads.</summary>
    public static class Catalog
    {
        public static string Language { get; private set; }

        public static void SetLanguage(string language)
        {
            Language = language;
        }
    }
}
