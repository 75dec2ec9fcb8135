/*
 * Sets up a page of partnership banners. Three commands each push a different initial page view
 * model, and buildBannerList binds each command to a banner's images and localized texts. A fourth
 * command makes a sync page the new navigation root, and its button is shown through
 * BottomButtonVisible only when the page is opened from registration. The constructor must create
 * the commands before it calls buildBannerList, because each banner copies the command reference
 * at that moment.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using Melbetra.Authentication;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// Plain data for one banner: the command it runs, two image file names and two lines of text.
    /// None of its properties raise change notifications.
    /// </summary>
    public class BannerModel
    {
   
        public ICommand GoToCommand { get; set; }
   
        public string BannerBackgroundSource { get; set; }
   
        public string BannerIconSource { get; set; }
   
        public string FirstLineText { get; set; }
   
        public string SecondLineText { get; set; }
    }


    public class PartnershipsListPageViewModel : BaseViewModel
    {
        private string buttonAvantiText;

        /// <summary>
        /// Starts true, but the constructor always overwrites it with fromRegistration, so the
        /// default false argument hides the button.
        /// </summary>
        private bool bottomButtonVisible = true;

        public ICommand GoToFlyingBluePageCommand { get; set; }
        public ICommand GoToMilleMigliaPageCommand { get; set; }
        public ICommand GoToVolarePageCommand { get; set; }
        public ICommand NavigateNextCommand { get; set; }

        public string ButtonAvantiText
        {
            get { return buttonAvantiText; }
            set { RaiseAndSetIfChanged(ref buttonAvantiText, value); }
        }
        
        public bool BottomButtonVisible
        {
            get { return bottomButtonVisible; }
            set { RaiseAndSetIfChanged(ref bottomButtonVisible, value); }
        }

        /// <summary>
        /// Assigned once, by buildBannerList during construction; its setter raises no change
        /// notification.
        /// </summary>
        public List<BannerModel> Banners { get; set; }

        public PartnershipsListPageViewModel(bool fromRegistration = false)
        {
            GoToFlyingBluePageCommand = ReactiveCommand.CreateFromTask(
                NavigateToFlyingBluePage);

            GoToMilleMigliaPageCommand = ReactiveCommand.CreateFromTask(
                NavigateToMilleMigliaPage);

            GoToVolarePageCommand = ReactiveCommand.CreateFromTask(
                NavigateToVolarePage);
            
            // Uses SetNewRootAsync with a SyncPageViewModel built with false, unlike the banner
            // commands, which use PushAsync.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.SetNewRootAsync(Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false)), true);
            });
            
            ButtonAvantiText = Catalog.GetValue("ButtonNessunaSceltaText");
            BottomButtonVisible = fromRegistration;
            
            buildBannerList();
        }

        /// <summary>
        /// Builds the banners in the order MilleMiglia, FlyingBlue, Volare. Each entry reads a
        /// command property, so calling this before the commands are assigned would leave those
        /// banners with null commands.
        /// </summary>
        void buildBannerList()
        {
            Banners = new List<BannerModel>
            {
                new BannerModel
                {
                    GoToCommand = GoToMilleMigliaPageCommand,
                    BannerBackgroundSource = "fb_banner.png",
                    BannerIconSource = "millemiglia_icon.png",
                    FirstLineText = Catalog.GetValue("DiscoverMilleMigliaBanner"),
                    SecondLineText = Catalog.GetValue("EarnMilleMigliaBanner"),
                },
                new BannerModel
                {
                    GoToCommand = GoToFlyingBluePageCommand,
                    BannerBackgroundSource = "fb_banner.png",
                    BannerIconSource = "fb_icon.png",
                    FirstLineText = Catalog.GetValue("DiscoverFlyingBlueBanner"),
                    SecondLineText = Catalog.GetValue("EarnFlyingBlueBanner"),
                },
                new BannerModel
                {
                    GoToCommand = GoToVolarePageCommand,
                    BannerBackgroundSource = "volare_banner.png",
                    BannerIconSource = "volare_icon.png",
                    FirstLineText = Catalog.GetValue("DiscoverVolareBanner"),
                    SecondLineText = Catalog.GetValue("EarnVolareBanner"),
                },
            };
        }

        /// <summary>
        /// Each navigation method builds its page view model through Build.ViewModel with a factory
        /// and pushes it; the three methods differ only in the view model type.
        /// </summary>
        async Task NavigateToFlyingBluePage()
        {
            await Navigator.PushAsync(
                Build.ViewModel<FlyingBlueInitialPageViewModel>(() =>
                    new FlyingBlueInitialPageViewModel()), true);
        }

        async Task NavigateToMilleMigliaPage()
        {
            await Navigator.PushAsync(
                Build.ViewModel<MilleMigliaInitialPageViewModel>(() =>
                    new MilleMigliaInitialPageViewModel()), true);
        }
        
        async Task NavigateToVolarePage()
        {
            await Navigator.PushAsync(
                Build.ViewModel<VolareInitialPageViewModel>(() =>
                    new VolareInitialPageViewModel()), true);
        }
    }
}
