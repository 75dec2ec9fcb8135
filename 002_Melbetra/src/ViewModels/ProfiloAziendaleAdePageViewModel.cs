/*
 * Collects a username, password and PIN and, once the user confirms, enables the Billy add-on for
 * the company and then stores these credentials on the server. The save command is enabled only
 * while all three fields hold non-whitespace text. The two server updates run in order: the
 * credentials are sent only after the add-on update succeeds. Only when both succeed does the
 * caller's callback receive the new add-on configuration and credentials. A failure at either step
 * shows the same error alert and does not call the callback.
 */
using Acr.UserDialogs;
using Melbetra.Services;
using RalneTra.Models;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Melbetra.ViewModels
{
    public class ProfiloAziendaleAdePageViewModel : BaseViewModel
    {
        private string adeUsername;
        public string AdeUsername
        {
            get => adeUsername;
            set => this.RaiseAndSetIfChanged(ref adeUsername, value);
        }

        private string adePassword;
        public string AdePassword
        {
            get => adePassword;
            set => this.RaiseAndSetIfChanged(ref adePassword, value);
        }

        private string adePin;
        public string AdePin
        {
            get => adePin;
            set => this.RaiseAndSetIfChanged(ref adePin, value);
        }

        /// <summary>
        /// These start as the values passed in; a save replaces them with the values it sent, and
        /// they are then handed to endViewModelAction.
        /// </summary>
        private ConfigurazioneAddons _addons;
        private AdeCredentials _adeCredentials;
        private Azienda _azienda;
        /// <summary>
        /// Caller's callback, invoked once after both server updates succeed.
        /// </summary>
        private Action<ConfigurazioneAddons, AdeCredentials> endViewModelAction;

        public ICommand SaveDatiAziendaliCommand {  get; set; }

        public ProfiloAziendaleAdePageViewModel(
            Azienda azienda,
            ConfigurazioneAddons addons, 
            AdeCredentials adeCredentials, 
            Action<ConfigurazioneAddons, AdeCredentials> endViewModelAction)
        {
            _addons = addons;
            _adeCredentials = adeCredentials; 
            this.endViewModelAction = endViewModelAction;
            _azienda = azienda;

            // The three fields start null, so the command starts disabled; for example a username
            // and password with a PIN of only spaces still leaves it disabled.
            SaveDatiAziendaliCommand = ReactiveCommand.CreateFromTask(SaveDatiAziendali,
                this.WhenAnyValue(
                    vm => vm.AdeUsername, vm => vm.AdePassword, vm => vm.AdePin,
                    (u, p, n) => new { usernameNotEmpty = !string.IsNullOrWhiteSpace(u), passwordNotEmpty = !string.IsNullOrWhiteSpace(p), pinNotEmpty = !string.IsNullOrWhiteSpace(n) })
                .Select(x => x.usernameNotEmpty && x.passwordNotEmpty && x.pinNotEmpty));
        }

        async Task SaveDatiAziendali()
        {
            // If the user cancels the confirmation, the method returns without making any server
            // call.
            var confirm = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("ActivateBillyMessageText"));

            if(confirm)
            {
                // Each branch disposes the loading indicator before its alert, so the indicator is
                // gone while the alert is shown.
                using (var loader = UserDialogs.Instance.Loading())
                {
                    // salvo configurazioni addons
                    _addons = new ConfigurazioneAddons
                    {
                        Id_Azienda = _azienda.IDAzienda.Value,
                        Billy = true,
                    };
                    // The new configuration holds only the company id and Billy = true, and
                    // IDAzienda.Value requires the company to have an id.
                    var addonResult = await AziendeAPIService.UpdateConfigurazioneAddons(_addons, _azienda.IDAzienda.Value);

                    if (addonResult)
                    {
                        // The credentials are built from the field values as they are when the
                        // save runs.
                        AdeCredentials credential = new AdeCredentials
                        {
                            IdAzienda = _azienda.IDAzienda.Value,
                            AeUser = AdeUsername,
                            AePassword = AdePassword,
                            AePin = AdePin
                        };
                        var adeResult = await AziendeAPIService.UpdateAdeCredentials(credential, _azienda.IDAzienda.Value);

                        if (adeResult)
                        {
                            loader?.Dispose();
                            await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ActivateBillyOkMessageText"));
                            //RESTITUISCE I DATI MODIFICATI
                            _adeCredentials = credential;
                            // Both updates succeeded: the credentials just sent replace the held
                            // ones and go to the caller together with the new add-on
                            // configuration.
                            endViewModelAction(_addons, _adeCredentials);
                            return;
                        }
                        else
                        {
                            loader?.Dispose();
                            // Reached when the add-on update succeeded but the credentials update
                            // failed; the add-on is already enabled on the server and the callback
                            // is not called.
                            await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ActivateBillyErrorMessageText"));
                            return;
                        }
                    }
                    else
                    {
                        loader?.Dispose();
                        await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ActivateBillyErrorMessageText"));
                    }
                }
            }
        }
    }
}
