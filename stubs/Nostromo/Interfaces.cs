// Stand-in for the Nostromo MVVM framework (assembly Nostromo, namespace Nostromo.Interfaces),
// written from this app's callers: the view-model and navigator contracts, and how a view is found.
using System;
using System.Threading.Tasks;
using Nostromo.Navigation;

namespace Nostromo.Interfaces
{
    public interface IPageViewModel
    {
        IPageNavigator Navigator { get; set; }

        void Load();

        Task Appearing();

        Task Disappearing();
    }

    public interface IPageNavigator
    {
        Task NavigateToAsync(IPageViewModel viewModel, NavigatorSettings settings);

        Task BackAsync(NavigatorSettings settings);
    }

    public interface IPlatformViewActivator
    {
        Type GetViewTypeForModel(Type viewModelType);
    }

    public interface IContainerImplementation
    {
        void Register(Type contract, Type implementation, bool singleInstance);

        void RegisterInstance(Type contract, object instance);

        object Resolve(Type type);
    }
}
