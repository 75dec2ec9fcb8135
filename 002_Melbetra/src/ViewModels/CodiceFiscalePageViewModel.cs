/*
 * Handles the step where a user enters a tax code (codice fiscale) for billing. On appearing, it
 * fetches the stored client's billing data and prefills the code. On confirm, it writes the code
 * into that data, saves it, and on success replaces the navigation root with the home page. The
 * optional link instead opens the full billing-data page. Failures from either API call are shown
 * through ErrorMessage, which also drives ErrorVisible.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using MvvmHelpers;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Nostromo.Services;
using Nostromo.Factories;
using System.Linq;
using Melbetra.Models;
using Melbetra.Services;

namespace Melbetra.ViewModels
{
	public class CodiceFiscalePageViewModel : BaseRegistrationViewModel
	{
        public Registration User { get; set; }

		public ClientiModel Cliente { get; set; }
		public PA_CessionarioCommittente Dati { get; set; }

		private string codiceFiscale;
		public string CodiceFiscale
		{
			get { return codiceFiscale; }
			set { this.RaiseAndSetIfChanged(ref codiceFiscale, value); }
		}

		private bool datiCompilati;
		public bool DatiCompilati
		{
			get { return datiCompilati; }
			set { this.RaiseAndSetIfChanged(ref datiCompilati, value); }
		}

		private string errorMessage;
        public string ErrorMessage
		{
			get { return errorMessage; }
			set
			{
				// Visibility is derived before the message is stored, so any non-empty message
				// shows the error area and an empty one hides it.
				ErrorVisible = !String.IsNullOrEmpty(value);
				this.RaiseAndSetIfChanged(ref errorMessage, value);
			}
		}

		private bool errorVisible;
        public bool ErrorVisible
		{
			get { return errorVisible; }
			set
			{
				this.RaiseAndSetIfChanged(ref errorVisible, value);
			}
		}

        public ICommand NavigateNextCommand { get; set; }

		public CodiceFiscalePageViewModel()
		{
			ButtonAvantiText = Catalog.GetValue("DatiFatturazioneSalva");
            OptionalLinkCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => { return GoToDatiFatturazione(); });
            // The command is enabled when the tax code is non-blank or DatiCompilati is true.
            // CombineLatest waits until both sources have emitted, and WhenAnyValue emits
            // immediately.
            NavigateNextCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => { return SendDatiCommand(); }, 
                                                                            this.WhenAnyValue((CodiceFiscalePageViewModel vm) => vm.CodiceFiscale, (string n) => !String.IsNullOrWhiteSpace(n))
                                                                                .CombineLatest(this.WhenAnyValue((CodiceFiscalePageViewModel vm) => vm.DatiCompilati, (bool sn) => sn), (codicePresent, datiPresent) => new { codicePresent, datiPresent })
                                                                                .Select(x => x.codicePresent || x.datiPresent));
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

				// The stored client is sent as JSON, and the payload of a successful response is
				// parsed as the billing record.
				string strCliente = JsonConvert.SerializeObject(User.cliente);
				RegistrationResponse resp = APIService.GetDatiFatturazione(strCliente);
                if (resp.success)
                {
                    Dati = JsonConvert.DeserializeObject<PA_CessionarioCommittente>(resp.payload.ToString());
                    // Only a code of exactly 16 characters is prefilled. Any other stored value
                    // leaves the field empty.
                    if (Dati.CodiceFiscale != null && Dati.CodiceFiscale.Length == 16)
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
					this.ErrorMessage = Catalog.GetValue(resp.message);
				}
			}

			await base.Appearing();
		}

		private async Task GoToDatiFatturazione()
		{
			await Navigator.PushAsync(Build.ViewModel<DatiFatturazionePageViewModel>(() => { return new DatiFatturazionePageViewModel(); }));
		}

		private async Task SendDatiCommand()
        {
			using (UserDialogs.Instance.Loading())
			{
				await Task.Delay(500);

				this.ErrorMessage = string.Empty;

				User = UserPersistence.GetStoredUser();
                // The entered code is put on the client before the billing data is fetched, and it
                // is copied again onto the returned record before that record is saved.
                User.cliente.CodFiscale = CodiceFiscale;
				string strCliente = JsonConvert.SerializeObject(User.cliente);

                RegistrationResponse resp = APIService.GetDatiFatturazione(strCliente);
				if (resp.success)
				{
					Dati = JsonConvert.DeserializeObject<PA_CessionarioCommittente>(resp.payload.ToString());
					Dati.CodiceFiscale = CodiceFiscale;

					string strDati = JsonConvert.SerializeObject(Dati);
					RegistrationResponse respSave = APIService.SaveDatiFatturazione(strCliente, strDati);

					if (!respSave.success)
					{
						this.ErrorMessage = Catalog.GetValue(respSave.message);
						this.ErrorVisible = true;
						return;
					}
				}
				else
				{
					this.ErrorMessage = Catalog.GetValue(resp.message);
					return;
				}

				this.ErrorVisible = false;
				this.ErrorMessage = "";

				// Reached only when both the fetch and the save succeeded. Any failure returns
				// earlier with the error shown and the page kept.
				await Navigator.SetNewRootAsync(Build.ViewModel<HomePageViewModel>(() => { return new HomePageViewModel(""); }));
			}
		}

        public bool IsCfValid()
        {
            string codFiscale = CodiceFiscale;

            // A null or empty code counts as valid. Otherwise only the trimmed length is checked:
            // "ABC" gives false, and any string of 16 or more characters gives true.
            if (!String.IsNullOrEmpty(codFiscale))
			{
                codFiscale = codFiscale.Trim();

                try
                {
                    if (codFiscale.Length < 16)
                    {
                        return false;
                    }
    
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
