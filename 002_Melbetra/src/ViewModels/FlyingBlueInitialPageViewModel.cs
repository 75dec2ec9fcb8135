/*
 * Builds the entry page of the FlyingBlue flow. The two marketing texts come from the stored
 * FlyingBlue settings, or from the catalog when those are absent or empty. The FlyingBlue code
 * already stored in configuration picks where NavigateNextCommand goes: to the insert-code page
 * when there is no code, otherwise to the update-code page. All values are read once, in the
 * constructor.
 */
using System;
using ReactiveUI;
using System.Windows.Input;
using Melbetra.Models;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Nostromo.Navigation;
using Xamarin.Essentials;

namespace Melbetra.ViewModels
{
    public class FlyingBlueInitialPageViewModel : BaseViewModel
    {
        public ICommand NavigateNextCommand { get; set; }

        private string flyingBlueCode;
        public string FlyingBlueCode
        {
            get => flyingBlueCode;
            set => this.RaiseAndSetIfChanged(ref flyingBlueCode, value);
        }

        public string FlyingBlueMarketingPageBigText { get; set; }
        public string FlyingBlueMarketingPageSmallText { get; set; }

        public FlyingBlueInitialPageViewModel()
            : base()
        {
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
            // A null settings object or a null value becomes string.Empty through ?? and then
            // falls to the catalog entry, so the page never binds null text.
            FlyingBlueMarketingPageBigText = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMarketingPageBigText ?? string.Empty;
            if (string.IsNullOrEmpty(FlyingBlueMarketingPageBigText))
            {
                FlyingBlueMarketingPageBigText = Catalog.GetValue("FlyingBlueMarketingPageBigText");
            }

            FlyingBlueMarketingPageSmallText = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMarketingPageSmallText ?? string.Empty;
            if (string.IsNullOrEmpty(FlyingBlueMarketingPageSmallText))
            {
                FlyingBlueMarketingPageSmallText = Catalog.GetValue("FlyingBlueMarketingPageSmallText");
            }
            // Read only here, so InsertCodePage branches on this snapshot. A code saved after
            // construction is seen only by a new instance of this view model.
            FlyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
        }

        private async Task InsertCodePage()
        {
            if (string.IsNullOrEmpty(FlyingBlueCode))
            {
                await Navigator.PushAsync(Nostromo.Build.ViewModel(() => new FlyingBlueInsertCodePageViewModel()));
            }
            else
            {
                await Navigator.PushAsync(Nostromo.Build.ViewModel(() => new FlyingBlueUpdateCodePageViewModel()));
            }
        }
    }
}
