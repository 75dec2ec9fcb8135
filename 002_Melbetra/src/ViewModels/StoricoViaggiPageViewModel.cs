/*
 * Shows the user's trips in two lists, concluded and not concluded, with ViaggiConclusiSelected
 * choosing which one is active. RefreshData runs on every Appearing and through
 * RefreshDataCommand; it fetches both lists from the trips API, sorts them by date and maps each
 * trip to a display model. Each display model carries its own command that reloads the trip and,
 * when an invoice id exists, downloads the PDF and opens it. Other commands replace the navigation
 * root with a new home page, or store a chosen trip and push its booking summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Messages;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class StoricoViaggiPageViewModel : BaseViewModel
    {
        private bool viaggiConclusiSelected;
        public bool ViaggiConclusiSelected { get => viaggiConclusiSelected; set => this.RaiseAndSetIfChanged(ref viaggiConclusiSelected, value); }

        private List<StoricoViaggioModel> viaggiConclusi;
        public List<StoricoViaggioModel> ViaggiConclusi { get => viaggiConclusi; set => this.RaiseAndSetIfChanged(ref viaggiConclusi, value); }

        private List<StoricoViaggioModel> viaggiNonConclusi;
        public List<StoricoViaggioModel> ViaggiNonConclusi { get => viaggiNonConclusi; set => this.RaiseAndSetIfChanged(ref viaggiNonConclusi, value); }

        private bool isRefreshing;
        public bool IsRefreshing { get => isRefreshing; set => this.RaiseAndSetIfChanged(ref isRefreshing, value); }

        public ICommand SelectViaggiConclusiCommand { get; set; }
        public ICommand SelectViaggiNonConclusiCommand { get; set; }
        public ICommand NuovoViaggioCommand { get; set; }
        public ICommand RefreshDataCommand { get; set; }

        public StoricoViaggiPageViewModel() : base()
        {
            // The page starts on the not-concluded list.
            ViaggiConclusiSelected = false;

            // The bool type argument is the command's result type, which here is the value just
            // assigned.
            SelectViaggiConclusiCommand = ReactiveCommand.Create<bool>(() => ViaggiConclusiSelected = true);
            SelectViaggiNonConclusiCommand = ReactiveCommand.Create<bool>(() => ViaggiConclusiSelected = false);
            NuovoViaggioCommand = ReactiveCommand.CreateFromTask(() => nuovoViaggio());
            RefreshDataCommand = ReactiveCommand.CreateFromTask(() => RefreshData());
        }

        public async override Task Appearing()
        {
            await base.Appearing();
            await RefreshData();
        }

        private async Task RefreshData()
        {
            IsRefreshing = true;

            using (IProgressDialog loader = UserDialogs.Instance.Loading(""))
            {
                // The refresh indicator is cleared as soon as the loading dialog is up, so only
                // the dialog covers the two fetches.
                IsRefreshing = false;
                var viaggiC = await ViaggiAPIService.GetViaggiConclusi();
                // Concluded trips are listed newest first, while not-concluded trips are listed
                // earliest first.
                ViaggiConclusi = viaggiC
                   .OrderByDescending(viaggio => viaggio.Data)
                   .Select(vc => buildStoricoViaggioModel(vc))
                   .ToList();

                var viaggiNonC = await ViaggiAPIService.GetViaggiNonConclusi();
                ViaggiNonConclusi = viaggiNonC
                    .OrderBy(viaggio => viaggio.Data)
                    .Select(vc => buildStoricoViaggioModel(vc))
                    .ToList();
            }
        }

        private async Task nuovoViaggio()
        {
             // Replaces the whole navigation stack with a new home page built with an empty string
             // argument.
             await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
        }

        private async Task downloadInvoice(int viaggioId)
        {
            using (IProgressDialog loader = UserDialogs.Instance.Loading(""))
            {
                // Uses azienda id 1 when no azienda is stored.
                int aziendaId = UserPersistence.GetStoredAzienda()?.Id ?? 1;
                var viaggio = await ViaggiAPIService.GetViaggio(viaggioId, aziendaId);
                // The property pattern matches only a non-null ID_Fattura and binds its value to
                // idFattura.
                if (viaggio.ID_Fattura is { } idFattura)
                {
                    (Stream fileStream, string nomeFile) = await MelbetraWS.GetInvoicePdfAsync(idFattura);
                    // Both a stream and a non-blank file name are needed to save and open the
                    // file. Otherwise the loader is hidden first so the alert is not covered by
                    // it.
                    if (fileStream is not null && !string.IsNullOrWhiteSpace(nomeFile))
                    {
                        await UserCommandService.SaveAndOpenFileAsync(fileStream, nomeFile);
                    }
                    else
                    {
                        loader?.Hide();
                        await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ViaggioNonFatturato"));
                    }
                }
                else
                {
                    // With no invoice id, the loader is hidden and disposed before the alert.
                    loader?.Hide();
                    loader?.Dispose();
                    await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ViaggioNonFatturato"));
                }
            }
        }

        /// <summary>
        /// A missing Mezzo shows the "InAssegnazione" text, a missing Autista shows "--", and Stato
        /// is used as a Catalog key. The invoice button follows Fatturato, and the command captures
        /// this trip's id.
        /// </summary>
        private StoricoViaggioModel buildStoricoViaggioModel(ViaggiModel viaggio)
        {
            return new StoricoViaggioModel()
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                Mezzo = string.IsNullOrEmpty(viaggio.Mezzo) ? Catalog.GetValue("InAssegnazione") : viaggio.Mezzo,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                DataOra = viaggio.Data,
                FullName = viaggio.Autista ?? "--",
                PassengersNumber = viaggio.NumeroPersone,
                StatusString = Catalog.GetValue(viaggio.Stato),
                Status = ViaggiStatusHelper.GetStatusViaggio(viaggio),
                DownloadInvoiceCommand = ReactiveCommand.CreateFromTask(() => downloadInvoice(viaggio.IDViaggio)),
                ShowFatturaButton = viaggio.Fatturato,
                IconColor = IconColor
            };
        }

        /// <summary>
        /// Reloads the full trip and stores it in ViaggioPersistence for the summary page, then
        /// pushes that page in client-summary mode. A null trip causes no navigation.
        /// </summary>
        public async Task GoToRiepilogoviaggio(int idViaggio)
        {
            int aziendaId = UserPersistence.GetStoredAzienda()?.Id ?? 1;
            var viaggio = await ViaggiAPIService.GetViaggio(idViaggio, aziendaId);
            if (viaggio != null)
            {
                ViaggioPersistence.SaveViaggio(viaggio);
                await Navigator.PushAsync(Build.ViewModel(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoCliente, "", false)));
            }
        }
    }
}
