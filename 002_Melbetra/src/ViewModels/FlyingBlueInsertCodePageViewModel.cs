/*
 * Collects a new FlyingBlue code and saves it for the stored user. NavigateNextCommand asks for
 * confirmation when a Volare or MilleMiglia code already exists, then calls
 * APIService.SaveFlyingBlueCode under a loading dialog. On success it resets navigation to the
 * home page with a success message, and on failure it shows a red toast. OptionalLinkCommand opens
 * the FlyingBlue marketing URL in the browser.
 */
using System;
using ReactiveUI;
using Melbetra.Models;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Drawing;
using Nostromo;
using Nostromo.Navigation;
using Xamarin.Essentials;

namespace Melbetra.ViewModels
{
    public class FlyingBlueInsertCodePageViewModel : BaseRegistrationViewModel
    {
        private string flyingBlueCode;
        public string FlyingBlueCode
        {
            get => flyingBlueCode;
            set => this.RaiseAndSetIfChanged(ref flyingBlueCode, value);
        }

        public FlyingBlueInsertCodePageViewModel()
            : base()
        {
            BottomButtonVisible = false;
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
            OptionalLinkCommand = ReactiveCommand.CreateFromTask(() => OpenFlyingBluePage());

            TitleFirstLine = Catalog.GetValue("FlyingBlueInsertCodeFirstLineTitle");
            TitleSecondLine = Catalog.GetValue("FlyingBlueInsertCodeSecondLineTitle");
            OptionLink = Catalog.GetValue("FlyingBlueRichiediCodice");
        }

        private async Task InsertCodePage()
        {
            bool showWarning = true;
            string volareCode = ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");
            string milleMigliaCode = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");
            // If either other loyalty code is stored, the user must confirm the change. Declining
            // leaves showWarning false, so nothing below runs and nothing is saved.
            if(!string.IsNullOrWhiteSpace(milleMigliaCode) || !string.IsNullOrWhiteSpace(volareCode))
            {
                bool answer = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AlertLoyaltyProgramChangeCodeMessageText"));
                showWarning = answer;

            }
            if(showWarning)
            {
                // The using block disposes the loading dialog on every path out, whether the save
                // succeeds, fails or is skipped for a blank code.
                using (UserDialogs.Instance.Loading(Catalog.GetValue("AlertLoadingMessageText")))
                {
                    // loading time
                    await Task.Delay(250);
                    // A blank or whitespace code only closes the loader: no API call is made and
                    // no message is shown.
                    if (!string.IsNullOrWhiteSpace(FlyingBlueCode))
                    {
                        Registration user = UserPersistence.GetStoredUser();
                        var response = await APIService.SaveFlyingBlueCode(user.cliente.IDCliente.ToString(), user.cliente.ID_Azienda.ToString(), FlyingBlueCode);
                        if (response.success)
                        {
                            // SetNewRootAsync replaces the whole navigation stack, so Back cannot
                            // return to this entry page after a successful save.
                            await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel(Catalog.GetValue("SuccessInsertFlyingBlueCode"))));
                        }
                        else
                        {
                            UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorInsertFlyingBlueCode")) { BackgroundColor = Color.Red });
                        }
                    }

                }
            }

        }

        private async Task OpenFlyingBluePage()
        {
            // The URL from the stored settings wins, and the catalog value is used when the
            // settings or the URL are null or empty.
            string link = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMarketingUrl ?? string.Empty;
            if(string.IsNullOrEmpty(link))
            {
                link = Catalog.GetValue("FlyingBlueMarketingUrl");
            }
            await Browser.OpenAsync(link);
        }
    }
}
