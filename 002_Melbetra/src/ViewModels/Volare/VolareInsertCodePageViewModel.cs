/*
 * Drives the page where the user enters a Volare loyalty code. The next command saves the code
 * through APIService, and the optional link opens a marketing page in the browser. Before saving,
 * it asks for confirmation if a MilleMiglia or FlyingBlue code is already stored. A successful
 * save makes a home page carrying a success text the new navigation root, and a failed save shows
 * a red toast.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Models;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;

namespace Melbetra.ViewModels.Volare
{
    public class VolareInsertCodePageViewModel : BaseRegistrationViewModel
    {
        private string volareCode;
        public string VolareCode
        {
            get { return volareCode;}
            set { this.RaiseAndSetIfChanged(ref volareCode, value); }
        }
        
        public VolareInsertCodePageViewModel()
        {
            BottomButtonVisible = false;
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
            OptionalLinkCommand= ReactiveCommand.CreateFromTask(() => OpenVolarePage());
            TitleFirstLine = Catalog.GetValue("VolareInsertCodeFirstLineTitle");
            TitleSecondLine = Catalog.GetValue("VolareInsertCodeSecondLineTitle");
            OptionLink = Catalog.GetValue("VolareRichiediCodice");
        }

        private async Task InsertCodePage()
        {
            var okProceed = true;
                 
            var previousCodeMilleMiglia = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");
            var previousCodeFlyingBlue = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
            // Confirmation is needed only when at least one of the two stored codes is non-blank.
            // Cancelling stops the whole save.
            if (!string.IsNullOrWhiteSpace(previousCodeMilleMiglia) || !string.IsNullOrWhiteSpace(previousCodeFlyingBlue))
            {
                okProceed = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AlertLoyaltyProgramChangeCodeMessageText"), null, null);
            }

            if (okProceed)
            {
                using (UserDialogs.Instance.Loading("")) 
                {
                    await Task.Delay(250);

                    // A blank code does nothing here: the loading dialog closes and no message is
                    // shown.
                    if (!string.IsNullOrWhiteSpace(VolareCode)) 
                    {
                        // The client and company ids come from the stored user and are sent as
                        // strings.
                        var user = UserPersistence.GetStoredUser();
                        var saveVolareCodeOperationResult = await APIService.SaveVolareCode(
                            user.cliente.IDCliente.ToString(),
                            user.cliente.ID_Azienda.ToString(),
                            VolareCode
                        );

                        if (saveVolareCodeOperationResult.success)
                        {
                            await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel(Catalog.GetValue("SuccessInsertVolareCode"))), true);
                        }
                        else
                        {
                            UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorInsertVolareCode")) {BackgroundColor = System.Drawing.Color.Red});
                        }
                    }
                }
            }
        }

        private async Task OpenVolarePage()
        {
                // Uses the URL from the stored Volare settings when present. A missing settings
                // object or an empty URL falls back to the fixed registration page.
                string url = SettingsPersistence.GetVolareSettings()?.VolareMarketingUrl ?? string.Empty;
                if (string.IsNullOrEmpty(url))
                {
                    url =
                        "https://www.volare.ita-airways.com/myloyalty/s/registration?language=it&market=it&source=web&startURL=https%3A%2F%2Fwww.ita-airways.com%2Fit_it";
                }
                await Browser.OpenAsync(url);
        }
    }
}
