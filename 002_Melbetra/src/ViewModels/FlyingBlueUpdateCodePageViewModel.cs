/*
 * Shows the user's Flying Blue code with the points logged against it, and lets the user edit and
 * save the code. On appearing it loads the stored user, fetches the point logs for that user and
 * code, and fills the headline and small text from the Flying Blue settings, with Catalog entries
 * as fallback. Editing is a toggle that remembers the code on entry and restores it on cancel.
 * Saving calls the API only for a changed code and, on success, reloads the customer configuration
 * and the points. currentUser is set in Appearing and read by both the point check and the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class FlyingBlueUpdateCodePageViewModel : BaseViewModel
    {
        string flyingBlueCode;

        public string FlyingBlueCode
        {
            get { return flyingBlueCode; }
            set { this.RaiseAndSetIfChanged(ref flyingBlueCode, value); }
        }

        bool editMode;

        public bool EditMode
        {
            get { return editMode; }
            set { this.RaiseAndSetIfChanged(ref editMode, value); }
        }

        string bigTextFirstLine;

        public string BigTextFirstLine
        {
            get { return bigTextFirstLine; }
            set { this.RaiseAndSetIfChanged(ref bigTextFirstLine, value); }
        }

        string bigTextSecondLine;

        public string BigTextSecondLine
        {
            get { return bigTextSecondLine; }
            set { this.RaiseAndSetIfChanged(ref bigTextSecondLine, value); }
        }

        string flyingBlueUpdateCodePageSmallText;

        public string FlyingBlueUpdateCodePageSmallText
        {
            get { return flyingBlueUpdateCodePageSmallText; }
            set { this.RaiseAndSetIfChanged(ref flyingBlueUpdateCodePageSmallText, value); }
        }

        bool hasPoints;

        public bool HasPoints
        {
            get { return hasPoints; }
            set { this.RaiseAndSetIfChanged(ref hasPoints, value); }
        }

        List<LogCurrencyAllianceModel> pointLogs;

        public List<LogCurrencyAllianceModel> PointLogs
        {
            get { return pointLogs; }
            set { this.RaiseAndSetIfChanged(ref pointLogs, value); }
        }

        public ICommand AskMoreLinkCommand { get; set; }

        public ICommand EditCodeCommand { get; set; }

        public ICommand UpdateFlyingBlueCodeCommand { get; set; }

        /// <summary>
        /// Holds the code as it was when edit mode was entered; it is put back if the user leaves
        /// edit mode through the toggle.
        /// </summary>
        string flyingBlueCodeTemp;
        /// <summary>
        /// Code as loaded from configuration at construction or last saved; saving only calls the
        /// API when the edited code differs from it.
        /// </summary>
        string flyingBlueCodeOriginal;
        /// <summary>
        /// Sum of credited points from the last fetched logs, rounded to whole points.
        /// </summary>
        decimal total;
        Registration currentUser;

        public FlyingBlueUpdateCodePageViewModel()
        {
            AskMoreLinkCommand = ReactiveCommand.CreateFromTask(OpenFlyingBluePage);
            EditCodeCommand = ReactiveCommand.Create(UpdateEditMode);
            UpdateFlyingBlueCodeCommand = ReactiveCommand.CreateFromTask(InsertCodePage);
            FlyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
            // The original is captured here and reassigned after each successful save, so a later
            // save is compared against the code last stored.
            flyingBlueCodeOriginal = FlyingBlueCode;
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            using (UserDialogs.Instance.Loading())
            {
                await Task.Delay(200);

                currentUser = UserPersistence.GetStoredUser();

                // Needs currentUser, set just above, for the customer id.
                await CheckAndUpdatePoints();

                FlyingBlueUpdateCodePageSmallText = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueUpdateCodePageSmallText ?? string.Empty;
                if (string.IsNullOrEmpty(FlyingBlueUpdateCodePageSmallText))
                {
                    FlyingBlueUpdateCodePageSmallText = Catalog.GetValue("FlyingBlueUpdateCodePageSmallText");
                }
            }
        }

        private async Task CheckAndUpdatePoints()
        {
            var checkedPoints = await APIService.GetFlyingBlueLogList(currentUser.cliente.IDCliente.ToString(),
                    FlyingBlueCode);
            PointLogs = checkedPoints;
            // HasPoints is true whenever any log exists, even if the credited points sum to zero,
            // while the headline texts below depend on the total.
            HasPoints = PointLogs.Any();

            // Math.Round on a decimal with no mode rounds halves to even, so 12.5 gives 12 and
            // 13.5 gives 14. A total of 0 or less leaves the second line empty and picks the
            // no-points headline.
            total = Math.Round(pointLogs.Sum(l => l.PuntiAccreditati), 0);
            BigTextSecondLine = total > 0 ? string.Format(Catalog.GetValue("FlyingBlueMigliaAccumulate"), total) : string.Empty;
            BigTextFirstLine = total > 0 ? Catalog.GetValue("FlyingBlueUpdateCodePageBigTextWithPoints") : Catalog.GetValue("FlyingBlueUpdateCodePageBigTextNoPoints");

        }

        private async Task OpenFlyingBluePage()
        {
            // The settings URL is used when present. The Catalog value is used when the settings
            // are missing or give an empty URL.
            var url = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMarketingUrl ?? string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                url = Catalog.GetValue("FlyingBlueMarketingUrl");
            }

            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Acts as both edit and cancel. Entering edit mode stores the current code in
        /// flyingBlueCodeTemp, and leaving it puts that code back, discarding edits: code X edited
        /// to Y and toggled off shows X again. The save path leaves edit mode by setting EditMode
        /// directly, so it keeps the saved code.
        /// </summary>
        private void UpdateEditMode()
        {
            if (!EditMode)
            {
                flyingBlueCodeTemp = FlyingBlueCode;
            }
            else
            {
                FlyingBlueCode = flyingBlueCodeTemp;
            }

            EditMode = !EditMode;
        }

        private async Task InsertCodePage()
        {
            using (UserDialogs.Instance.Loading())
            {
                // An unchanged code skips the API and only leaves edit mode.
                if (!FlyingBlueCode.Equals(flyingBlueCodeOriginal))
                {
                    var storedResponse = await APIService.SaveFlyingBlueCode(currentUser.cliente.IDCliente.ToString(),
                        currentUser.cliente.ID_Azienda.ToString(),
                        FlyingBlueCode);

                    if (storedResponse.success)
                    {
                        flyingBlueCodeOriginal = FlyingBlueCode;
                        UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("SuccessUpdateFlyingBlueCode")));

                        // After a successful save, the customer configuration is fetched again and
                        // stored, then the point logs are fetched for the new code.
                        var configuration = await MelbetraWS.GetConfigurazioneCliente(currentUser.cliente.IDCliente, currentUser.idazienda);
                        ConfigurationPersistence.SaveConfiguration(configuration);

                        await CheckAndUpdatePoints();

                        EditMode = false;
                    }
                    else
                    {
                        // On failure, edit mode stays on and flyingBlueCodeOriginal is unchanged,
                        // so the user can correct the code and save again.
                        UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorUpdateFlyingBlueCode"))
                        { BackgroundColor = System.Drawing.Color.Red });
                    }
                }
                else
                {
                    EditMode = false;
                }
            }
        }
    }
}
