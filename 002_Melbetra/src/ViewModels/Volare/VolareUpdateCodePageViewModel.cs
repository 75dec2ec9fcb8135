/*
 * Backs the page that shows the user's stored Volare code and the points logged for it, and lets
 * the user edit and resave the code. The constructor reads the code from stored configuration.
 * Appearing then loads the stored user and the points, so currentUser must be set there before any
 * save. EditCodeCommand toggles edit mode and keeps a copy to restore. UpdateVolareCodeCommand
 * saves a changed code, refreshes the configuration and the points, and leaves edit mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using ReactiveUI;
using Xamarin.Essentials;

namespace Melbetra.ViewModels.Volare
{
    public class VolareUpdateCodePageViewModel : BaseViewModel
    {
        private String volareCode;
        private bool editMode;
        private String bigTextFirstLine;
        private String bigTextSecondLine;
        private String volareUpdateCodePageSmallText;
        
        private bool hasPoints;
        private List<LogCurrencyAllianceModel> pointLogs;
        /// <summary>
        /// Copy taken when edit mode starts, restored if edit mode is left through the toggle.
        /// </summary>
        private String VolareCodeTemp;
        /// <summary>
        /// Last code known to be saved. A save is sent only when VolareCode differs from it.
        /// </summary>
        private String VolareCodeOriginal;
        
        /// <summary>
        /// Rounded sum of credited points from the last load.
        /// </summary>
        decimal total = 0;
        
        Registration currentUser;

        public String VolareCode
        {
            get { return volareCode;}
            set { this.RaiseAndSetIfChanged(ref volareCode, value); }
        }
        
        public bool EditMode
        {
            get { return editMode;}
            set { this.RaiseAndSetIfChanged(ref editMode, value); }
        }
        
        public String BigTextFirstLine
        {
            get { return bigTextFirstLine;}
            set { this.RaiseAndSetIfChanged(ref bigTextFirstLine, value); }
        }
        
        public String BigTextSecondLine
        {
            get { return bigTextSecondLine;}
            set { this.RaiseAndSetIfChanged(ref bigTextSecondLine, value); }
        }
        
        public String VolareUpdateCodePageSmallText
        {
            get { return volareUpdateCodePageSmallText;}
            set { this.RaiseAndSetIfChanged(ref volareUpdateCodePageSmallText, value); }
        }
        
        public bool HasPoints
        {
            get { return hasPoints;}
            set { this.RaiseAndSetIfChanged(ref hasPoints, value); }
        }
        
        public List<LogCurrencyAllianceModel> PointLogs
        {
            get { return pointLogs;}
            set { this.RaiseAndSetIfChanged(ref pointLogs, value); }
        }

        public ICommand AskMoreLinkCommand { get; set; }
        public ICommand EditCodeCommand { get; set; }
        public ICommand UpdateVolareCodeCommand { get; set; }

        public VolareUpdateCodePageViewModel()
        {
            AskMoreLinkCommand = ReactiveCommand.CreateFromTask(() => OpenVolarePage());
            EditCodeCommand = ReactiveCommand.Create(() => UpdateEditMode());
            UpdateVolareCodeCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
            
            // Starts from the configuration value, so VolareCodeOriginal holds the stored code
            // until a save succeeds.
            VolareCode = ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");
            VolareCodeOriginal = VolareCode;
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(200);
                // The stored user must be loaded before the points query and any later save,
                // because both read its client ids.
                currentUser = UserPersistence.GetStoredUser();
                
                await CheckAndUpdatePoints();
                
                // Uses the small text from the Volare settings, or the catalog text when it is
                // missing or empty.
                VolareUpdateCodePageSmallText = SettingsPersistence.GetVolareSettings()?.VolareUpdateCodePageSmallText ?? string.Empty;
                if (string.IsNullOrEmpty(VolareUpdateCodePageSmallText))
                {
                    VolareUpdateCodePageSmallText = Catalog.GetValue("VolareUpdateCodePageSmallText");
                }
            }
        }
        
        private async Task OpenVolarePage()
        {
                // Chooses the URL the same way as the insert page: the stored settings URL,
                // otherwise the fixed registration page.
                string url = SettingsPersistence.GetVolareSettings()?.VolareMarketingUrl ?? string.Empty;
                if (string.IsNullOrEmpty(url))
                {
                    url =
                        "https://www.volare.ita-airways.com/myloyalty/s/registration?language=it&market=it&source=web&startURL=https%3A%2F%2Fwww.ita-airways.com%2Fit_it";
                }
                await Browser.OpenAsync(url);
        }

        /// <summary>
        /// Loads the point log for the client and the current code, then derives HasPoints and the
        /// header texts from it.
        /// </summary>
        private async Task CheckAndUpdatePoints()
        {
            var pointLogs = await APIService.GetVolareLogList(currentUser.cliente.IDCliente.ToString(), VolareCode);

            PointLogs = pointLogs;

            HasPoints = PointLogs.Any();
            
            // Sums the credited points and rounds to a whole number using round-half-to-even, so
            // 12.25 and 30.25 sum to 42.5, which rounds to 42. Only a positive total shows the
            // formatted line; otherwise the line is empty.
            total = Math.Round(pointLogs.Sum(l => l.PuntiAccreditati), 0);
            BigTextSecondLine = total > 0 ? String.Format(Catalog.GetValue("VolarePuntiAccumulati"), total) : String.Empty;

            BigTextFirstLine = Catalog.GetValue("EarnMilleMigliaHeader");
        }
        
        /// <summary>
        /// Entering edit mode stores the current code. Toggling out restores that code and discards
        /// typed changes, because only the save command keeps edits.
        /// </summary>
        private void UpdateEditMode()
        {
            if (!EditMode)
            {
                VolareCodeTemp = VolareCode;
            }
            else
            {
                VolareCode = VolareCodeTemp;
            }

            EditMode = !EditMode;
        }

        private async Task InsertCodePage()
        {
            using (UserDialogs.Instance.Loading("")) 
            {
                // The comparison is ordinal and case-sensitive, so a change of letter case alone
                // counts as a change. An unchanged code just closes edit mode.
                if (!VolareCode.Equals(VolareCodeOriginal))
                {
                    var saveVolareCodeOperationResult = await APIService.SaveVolareCode(
                        currentUser.cliente.IDCliente.ToString(),
                        currentUser.cliente.ID_Azienda.ToString(),
                        VolareCode
                    );

                    if (saveVolareCodeOperationResult.success)
                    {
                        // The original is updated right away, so saving the same code again is
                        // skipped.
                        VolareCodeOriginal = VolareCode;
                        UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("SuccessUpdateVolareCode")));
                        // The client's configuration is fetched again and stored, replacing the
                        // local copy.
                        var configurazione = await MelbetraWS.GetConfigurazioneCliente(currentUser.cliente.IDCliente, currentUser.idazienda);
                        ConfigurationPersistence.SaveConfiguration(configurazione);
                        
                        // Points are reloaded for the new code while the loading dialog is still
                        // open.
                        await CheckAndUpdatePoints();
                        EditMode = false;
                    }
                    else
                    {
                        // On failure, edit mode stays on and the typed code is kept, so the user
                        // can retry.
                        UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorUpdateVolareCode")) {BackgroundColor = System.Drawing.Color.Red});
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
