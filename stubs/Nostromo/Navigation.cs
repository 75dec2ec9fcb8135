// Stand-in for the Nostromo MVVM framework (assembly Nostromo, namespace Nostromo.Navigation),
// written from this app's callers: navigation settings, the push/pop/new-root helpers that
// view-models call on their navigator, and the navigator of a modal stack.
using System.Threading.Tasks;
using Nostromo.Interfaces;
using Xamarin.Forms;

namespace Nostromo.Navigation
{
    public class NavigatorSettings
    {
        public NavigatorSettings()
        {
        }

        public NavigatorSettings(bool isModal, bool usePlatformAnimation)
        {
            IsModal = isModal;
            UsePlatformAnimation = usePlatformAnimation;
        }

        public bool IsModal { get; set; }

        public bool UsePlatformAnimation { get; set; }
    }

    public class NavigationSettings : NavigatorSettings
    {
        public bool PopToRoot { get; set; }

        public IPageViewModel NewRoot { get; set; }
    }

    public static class PageNavigationExtensions
    {
        public static Task PushAsync(this IPageNavigator navigator, IPageViewModel viewModel, bool animated = true) =>
            navigator.NavigateToAsync(viewModel, new NavigatorSettings(false, animated));

        public static Task PushModalAsync(this IPageNavigator navigator, IPageViewModel viewModel, bool animated = true) =>
            navigator.NavigateToAsync(viewModel, new NavigatorSettings(true, animated));

        public static Task PopAsync(this IPageNavigator navigator, bool animated = true) =>
            navigator.BackAsync(new NavigatorSettings(false, animated));

        public static Task PopModalAsync(this IPageNavigator navigator, bool animated = true) =>
            navigator.BackAsync(new NavigatorSettings(true, animated));

        public static Task PopToRootAsync(this IPageNavigator navigator, bool animated = true) =>
            navigator.BackAsync(new NavigationSettings { PopToRoot = true, UsePlatformAnimation = animated });

        public static Task SetNewRootAsync(this IPageNavigator navigator, IPageViewModel viewModel, bool animated = true) =>
            navigator.BackAsync(new NavigationSettings { PopToRoot = true, NewRoot = viewModel, UsePlatformAnimation = animated });
    }

    /// <summary>
    /// The navigation stack of a page shown modally. Pushes stay in its own stack, a new root goes to
    /// the navigator that opened it, and going back from its first page closes it.
    /// </summary>
    public class ModalNavigator : NavigationPage, IPageNavigator
    {
        private readonly IPageNavigator parent;

        public ModalNavigator(Page page) : base(page)
        {
            parent = (page.BindingContext as IPageViewModel)?.Navigator ?? Application.Current as IPageNavigator;
        }

        public async Task NavigateToAsync(IPageViewModel viewModel, NavigatorSettings settings)
        {
            viewModel.Navigator = this;
            var page = Build.View<Page>(viewModel);
            page.BindingContext = viewModel;
            if (settings.IsModal)
            {
                var modal = new ModalNavigator(page);
                viewModel.Navigator = modal;
                await Navigation.PushModalAsync(modal, settings.UsePlatformAnimation);
            }
            else
            {
                await PushAsync(page, settings.UsePlatformAnimation);
            }
        }

        public async Task BackAsync(NavigatorSettings settings)
        {
            var navigation = settings as NavigationSettings;
            if (navigation?.PopToRoot == true)
            {
                if (navigation.NewRoot != null)
                {
                    await parent.BackAsync(settings);
                }
                else
                {
                    await PopToRootAsync(settings.UsePlatformAnimation);
                }
            }
            else if (settings.IsModal || Navigation.NavigationStack.Count <= 1)
            {
                await Navigation.PopModalAsync(settings.UsePlatformAnimation);
            }
            else
            {
                await PopAsync(settings.UsePlatformAnimation);
            }
        }
    }
}
