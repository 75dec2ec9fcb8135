/*
 * Lets a user review and save the codice fiscale used for billing, then hands control back through
 * SaveViaggioDelegateAsync. Appearing loads the stored billing data and keeps its code in
 * _originalCF. SendCF compares the code it is given with that value: an unchanged code skips the
 * server and only pops the page and runs the delegate. A changed code is written into the user's
 * cliente, billing data is fetched again, the new code is placed in it, and both are sent to
 * SaveDatiFatturazione. Both success paths invoke SaveViaggioDelegateAsync without a null check,
 * so it must be set beforehand.
 */
using Acr.UserDialogs;
using Melbetra.Models;
using Melbetra.ViewModels;
using Nostromo.Navigation;
using System;
using Nostromo;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class DettagliCodiceFiscaleViewModel : BaseRegistrationViewModel
    {

        private string codiceFiscale;
        private bool datiCompilati = false;

        public Registration User { get; set; }
        public ClientiModel Cliente { get; set; }
        public PA_CessionarioCommittente Dati { get; set; }
        public Func<Task> SaveViaggioDelegateAsync { get; set; }

        public string CodiceFiscale { get => codiceFiscale; set => this.RaiseAndSetIfChanged(ref codiceFiscale, value); }
        /// <summary>
        /// Either this flag being true or a non-blank CodiceFiscale enables NavigateNextCommand.
        /// </summary>
        public bool DatiCompilati { get => datiCompilati; set => this.RaiseAndSetIfChanged(ref datiCompilati, value); }

        public ICommand NavigateExtraCommand { get; }

        /// <summary>
        /// Holds the billing code exactly as loaded, even when it is not 16 characters or is null,
        /// so SendCF can tell whether anything changed.
        /// </summary>
        public string _originalCF = "";

        public DettagliCodiceFiscaleViewModel()
        {
            ButtonAvantiText = Catalog.GetValue("DatiFatturazioneSalva");
            // Sends the fixed code "X" instead of the entered value and never goes through
            // IsCfValid.
            NavigateExtraCommand = ReactiveCommand.CreateFromTask(() => SendDatiExtraComunitari());
            // CanExecute combines the latest values of two streams. For example, an empty code
            // with DatiCompilati false disables the button, and either one alone enables it.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => SendDatiCommand(), this.WhenAnyValue(vm => vm.CodiceFiscale,
                                                                                                                                                                (string n) => !string.IsNullOrWhiteSpace(n))
                                                                                                                            .CombineLatest(this.WhenAnyValue(vm => vm.DatiCompilati, (sn) => sn == true), 
                                                                                                                                           (bool codicePresent,  bool datiPresent) => new { codicePresent, datiPresent })
                                                                                                                            .Select(x => x.codicePresent || x.datiPresent));
        }

        private async Task SendDatiExtraComunitari()
        {            
            await SendCF("X");
        }

        public override void Load()
        {
            base.Load();                
        }

        public override async Task Appearing()
        {
            using (UserDialogs.Instance.Loading())
            {
                await Task.Delay(500);
                User = UserPersistence.GetStoredUser();
                var user = JsonConvert.SerializeObject(User.cliente);
                RegistrationResponse res = APIService.GetDatiFatturazione(user);
                if (res.success)
                {
                    Dati = (PA_CessionarioCommittente)Newtonsoft.Json.JsonConvert.DeserializeObject<PA_CessionarioCommittente>(res.payload.ToString());
                    _originalCF = Dati.CodiceFiscale;
                    // Only a 16-character stored code is shown in the field. For example, a stored
                    // 11-character value shows blank but stays in _originalCF, so saving that
                    // exact value again would be treated as unchanged.
                    if (Dati.CodiceFiscale?.Length == 16)
                    {
                        CodiceFiscale = Dati.CodiceFiscale;
                    }
                    else
                    {
                        CodiceFiscale = "";
                    }
                }
                else
                {
                    // The server message is used as a Catalog key to get localized text.
                    ErrorMessage = Catalog.GetValue(res.message);
                }
            }
            await base.Appearing();
        }

        private async Task SendDatiCommand()
        {
            // An invalid code just returns; no error message is set here.
            if (IsCfValid())
            {
                await SendCF(this.CodiceFiscale);
            }
        }

        /// <summary>
        /// Compares cf against the loaded value. When unchanged, nothing is sent and the trip is
        /// saved directly after popping.
        /// </summary>
        private async Task SendCF(string cf)
        {
            using (UserDialogs.Instance.Loading())
            {
                // Ordinal string equality: "X" matches only if the loaded code was exactly "X",
                // and any whitespace difference counts as a change.
                if (cf == _originalCF)
                {
                    await Navigator.PopAsync(true);
                    await SaveViaggioDelegateAsync();
                    return;
                }
                ErrorMessage = string.Empty;
                // Gets a fresh user before overwriting CodFiscale, so the billing request is made
                // with the new code.
                User = await Auth.Validate(false);
                User.cliente.CodFiscale = cf;
                var user = JsonConvert.SerializeObject(User.cliente);
                RegistrationResponse res = APIService.GetDatiFatturazione(user);
                if (res.success)
                {
                    Dati = (PA_CessionarioCommittente)Newtonsoft.Json.JsonConvert.DeserializeObject<PA_CessionarioCommittente>(res.payload.ToString());
                    // The fetched data is overwritten with cf, so the saved record carries the new
                    // code whatever the server returned.
                    Dati.CodiceFiscale = cf;
                    var cliente = JsonConvert.SerializeObject(Dati);
                    RegistrationResponse saveRes = APIService.SaveDatiFatturazione(user, cliente);
                    if (!saveRes.success)
                    {
                        ErrorMessage = Catalog.GetValue(saveRes.message);
                        ErrorVisible = true;
                    }
                    else
                    {
                        ErrorVisible = false;
                        ErrorMessage = "";
                        // Refreshes the user after a successful save, before popping and running
                        // the delegate.
                        User = await Auth.Validate(false);
                        await Navigator.PopAsync(true);
                        await SaveViaggioDelegateAsync();
                    }
                }
                else
                {
                    ErrorMessage = Catalog.GetValue(res.message);
                }
            }
        }

        public bool IsCfValid()
        {
            string cf = this.CodiceFiscale;
            // Null or empty counts as valid. Otherwise the trimmed text must be at least 16
            // characters: " ABC " trims to 3 and fails, while a 17-character string passes because
            // only the lower bound is checked.
            if (!string.IsNullOrEmpty(cf))
            {
                cf = cf.Trim();
                try
                {
                    if (cf.Length < 16)
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public bool CheckData()
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
