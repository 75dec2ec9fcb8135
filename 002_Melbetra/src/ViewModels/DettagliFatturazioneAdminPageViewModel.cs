/*
 * Edits the billing details of a trip kept in local persistence, for an admin user. The
 * constructor loads the stored trip into two-decimal string fields. The first Appearing loads
 * payment methods and the VAT rate. The Imponibile and AliquotaIVA setters recompute Importo as
 * taxable amount plus VAT. Saving copies the fields back onto the trip and calls save or
 * save-and-send on the ViaggioVM. On failure it stores the trip again and shows an error page;
 * cancelling discards the stored trip after confirmation.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Nostromo.Interfaces;
using System.Windows.Input;
using System.Linq;
using Nostromo;
using ReactiveUI;
using RalneTra.Models;
using Melbetra.Models;
using Acr.UserDialogs;
using Nostromo.Navigation;

namespace Melbetra.ViewModels
{
	public class DettagliFatturazioneAdminPageViewModel : BaseRegistrationViewModel

    {
		/// <summary>
		/// Filled once in Appearing and offered to the picker in SelectMetodoDiPagamento; it stays
		/// empty until that first load completes.
		/// </summary>
		List<MetodoPagamentoModel> metodiPagamento = new List<MetodoPagamentoModel>();

		string metodoDiPagamento;
		public string MetodoDiPagamento
		{
			get { return metodoDiPagamento; }
			set
			{
				this.RaiseAndSetIfChanged(ref metodoDiPagamento, value);
			}
		}

		string aliquotaIVA;
		public string AliquotaIVA
		{
			get { return aliquotaIVA; }
			set
			{
				this.RaiseAndSetIfChanged(ref aliquotaIVA, value);

                // Importo is recomputed only when both this rate and Imponibile parse; otherwise
                // it keeps its old text. For example, Imponibile "100.00" with rate "22" gives 100
                // + 22 = "122.00".
                if (!String.IsNullOrEmpty(value)) {
					decimal parsedValue;
					if (decimal.TryParse(value, out parsedValue)) {
						var importo = decimal.Parse(value);

						if (!String.IsNullOrEmpty(Imponibile) && decimal.TryParse(Imponibile, out parsedValue)) {
							var imponibile = decimal.Parse(Imponibile);
							Importo = Math.Round(calcolaTotale(imponibile, importo),2).ToString();
						}
					}
				}
			}
		}

		string preventivo;
		public string Preventivo
		{
			get { return preventivo; }
			set
			{
				this.RaiseAndSetIfChanged(ref preventivo, value);
			}
		}

        string imponibile;
		public string Imponibile
		{
			get { return imponibile; }
			set
			{
				this.RaiseAndSetIfChanged(ref imponibile, value);
                    // Mirrors the AliquotaIVA setter, so the total follows whichever of the two
                    // fields is edited last.
                    if (!String.IsNullOrEmpty(value))
                    {
						decimal parsedValue;
						if (decimal.TryParse(value, out parsedValue))
						{
							var importo = decimal.Parse(value);
							if (!String.IsNullOrEmpty(AliquotaIVA) && decimal.TryParse(AliquotaIVA, out parsedValue))
                            {
								var aliquota = decimal.Parse(AliquotaIVA);
								Importo = Math.Round(calcolaTotale(importo, aliquota), 2).ToString();
							} 
						}
					}
			}
		}

		string importo;
		public string Importo
		{
			get { return importo; }
			set
			{
				this.RaiseAndSetIfChanged(ref importo, value);
			}
		}

		string prezzoCollaboratore;
		public string PrezzoCollaboratore
		{
			get { return prezzoCollaboratore; }
			set
			{
				this.RaiseAndSetIfChanged(ref prezzoCollaboratore, value);
			}
		}

		string avere;
		public string Avere
		{
			get { return avere; }
			set
			{
				this.RaiseAndSetIfChanged(ref avere, value);
			}
		}

		/// <summary>
		/// Not derived from the trip here; its value is copied onto the trip in saveViaggio.
		/// </summary>
		bool importoFissato;
		public bool ImportoFissato
		{
			get { return importoFissato; }
			set
			{
				this.RaiseAndSetIfChanged(ref importoFissato, value);
			}
		}

		/// <summary>
		/// Guards the one-time load, because AddRange would append the payment methods again on
		/// every later appearance.
		/// </summary>
		bool firstAppear = true;
		ViaggiModel currentViaggio;
		ViaggioVM viaggiovm;
		decimal originalImporto;
		public ICommand AnnullaViaggioCommand { get; set; }
		public ICommand SalvaViaggioCommand { get; set; }
		public ICommand SalvaEInviaViaggioCommand { get; set; }

		public DettagliFatturazioneAdminPageViewModel(ViaggioVM viaggioVm, string metodoDiPagamento)
        {
            viaggiovm = viaggioVm;

            Title = Catalog.GetValue("DettagliFatturazioneAdminTitle");
			TitleFirstLine = Catalog.GetValue("DettagliFatturazioneAdminFirstLineText");
			TitleSecondLine = Catalog.GetValue("DettagliFatturazioneAdminSecondLineText");

			AnnullaViaggioCommand = ReactiveCommand.CreateFromTask(() => AnnullaViaggio());
			SalvaViaggioCommand = ReactiveCommand.CreateFromTask(() => saveViaggio(false));
			SalvaEInviaViaggioCommand = ReactiveCommand.CreateFromTask(() => saveViaggio(true));

			currentViaggio = ViaggioPersistence.GetStoredViaggio();

			Preventivo = String.Format("{0:0.00}", currentViaggio.Preventivo);
			// Importo and Imponibile both start from the stored Importo (0.00 when missing), and
			// no rate is known yet. The shown total therefore equals the taxable amount until
			// Appearing sets AliquotaIVA.
			Importo = String.Format("{0:0.00}", currentViaggio.Importo.GetValueOrDefault());
			Imponibile = String.Format("{0:0.00}", currentViaggio.Importo.GetValueOrDefault());
			PrezzoCollaboratore = String.Format("{0:0.00}", currentViaggio.Commissione.GetValueOrDefault());
			Avere = currentViaggio.Avere;

			MetodoDiPagamento = metodoDiPagamento;
			originalImporto = currentViaggio.Importo.GetValueOrDefault();
		}

		public override async Task Appearing()
		{
			await base.Appearing();

			if (firstAppear)
			{
				firstAppear = false;

				var metodi = await MelbetraWS.GetModPagamentoDD();
                metodiPagamento.AddRange(metodi.Select(m => new MetodoPagamentoModel
				{
					Id = m.ID,
					Description = m.Desc,
					IsPersonal = false
				}).ToList());

				var aliquota = await MelbetraWS.GetAliquotaAzienda(currentViaggio.ID_Azienda);

				// A rate already on the trip wins over the company's rate. Formatting with "00"
				// pads to two digits (4 becomes "04"), and setting AliquotaIVA triggers the total
				// recompute.
				if (currentViaggio.AliquotaIva.HasValue)
				{
					AliquotaIVA = String.Format("{0:00}", currentViaggio.AliquotaIva.Value);
				}
				else {
					AliquotaIVA = aliquota["Aliquota"].ToString();
				}
			}
		}

		/// <summary>
		/// The invia flag only chooses between the save and the save-and-send call; both paths
		/// share the same copying, cleanup and navigation.
		/// </summary>
		async Task saveViaggio(bool invia)
		{
			currentViaggio.Preventivo = Preventivo;
			currentViaggio.Avere = Avere;
            // Text that does not parse leaves the trip's previous AliquotaIva in place.
            if (decimal.TryParse(AliquotaIVA, out decimal parsedValue))
				currentViaggio.AliquotaIva = parsedValue;
			currentViaggio.ModalitaPagamento = MetodoDiPagamento;
			currentViaggio.ImportoFissato = ImportoFissato;

			// The updated trip is handed to viaggiovm before either save call is made.
			viaggiovm.ViaggioItem = currentViaggio;

			IProgressDialog loader = null;
			try
			{
				// The taxable amount, not the computed total, is stored as Importo; Convert.ToDecimal
				// throws on text that does not parse and returns 0 on null, and the catch below tells
				// the user.
				currentViaggio.Importo = Convert.ToDecimal(Imponibile);
				currentViaggio.Commissione = Convert.ToDecimal(PrezzoCollaboratore);
				// The loader is assigned before the using block so the catch can dismiss it when
				// the save throws. The stored trip is deleted only after the save call returns
				// without an exception.
				using (loader = Acr.UserDialogs.UserDialogs.Instance.Loading(""))
				{
					if (invia)
					{
						await viaggiovm.SaveInviaViaggioAdmin();
					}
                    else
                    {
						await viaggiovm.SaveViaggioAdmin();
					}

					ViaggioPersistence.DeleteStoredViaggio();
				}

				// On success the navigation stack is replaced, so the user cannot go back to this
				// page.
				await Navigator.SetNewRootAsync(Build.ViewModel(() => new ViaggioConfermatoPageViewModel(0, true, currentViaggio.ID_Cliente, -1)));
			}
			catch (Exception)
			{
				loader?.Dispose();
				// The edited trip is written back to persistence so the input is kept after a
				// failed save.
				ViaggioPersistence.SaveViaggio(currentViaggio);

				await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("ViaggioSavedErrorFirstLabel"), Catalog.GetValue("ViaggioSavedErrorSecondLabel"), Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra, false)));
				return;
			}
		}

		/// <summary>
		/// Opens a modal single-selection list over the loaded methods, searchable by Description,
		/// with the result passed to ConfirmMetodoDiPagamento.
		/// </summary>
		internal async Task SelectMetodoDiPagamento()
		{
			await Navigator.PushModalAsync(Build.ViewModel(() => new SearchListPageViewModel(
				typeof(MetodoPagamentoModel),
				Catalog.GetValue("MetodiDiPagamentoSearchTitle"),
				metodiPagamento.Cast<object>().ToList(),
				Melbetra.Models.SelectionMode.Single,
				ConfirmMetodoDiPagamento,
				new List<string> { nameof(MetodoPagamentoModel.Description) },
				nameof(MetodoPagamentoModel.Id),
				nameof(MetodoPagamentoModel.Description)
			)));
		}

		/// <summary>
		/// Only the first selected item's Description is kept; its Id is not stored.
		/// </summary>
		void ConfirmMetodoDiPagamento(List<object> obj)
		{
			var m = obj.FirstOrDefault();
			var metodoPagamento = m as MetodoPagamentoModel;
			MetodoDiPagamento = metodoPagamento.Description;
		}

		async Task AnnullaViaggio()
		{
			var result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskDeleteViaggio"), Catalog.GetValue("AskDeleteViaggioTitle"));
			// Nothing is discarded unless the user confirms.
			if (result)
			{
				ViaggioPersistence.DeleteStoredViaggio();
				await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
			}
		}

		/// <summary>
		/// Removes VAT from a gross price as price * 100 / (100 + vat), with a rate of 10 when vat
		/// is null. For example, 110 with no rate gives 100.
		/// </summary>
		decimal scorporoIva(decimal price, decimal? vat)
		{
			decimal vatValue = vat.HasValue ? vat.Value : 10;

			decimal priceWithNoVat = price * 100 / (100 + vatValue);
			return priceWithNoVat;
		}

		/// <summary>
		/// Returns price * (1 + iva / 100), or 0 when either value is null. For example, 50 at 10
		/// gives 55.
		/// </summary>
		decimal calcolaTotale(decimal? price, decimal? iva)
		{
			decimal myresult = 0;
			if (price != null && iva != null)
			{
				myresult = price.Value + (price.Value * (iva.Value / 100));
			}

			return myresult;
		}

    }
}
