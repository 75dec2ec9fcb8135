/*
 * Shows one shared trip from the marketplace and lets the current company acquire it. The
 * constructor builds the commands, resolves the payment service and fills the bindable fields from
 * the stored trip through LoadViaggioInfo. That method also waits synchronously on the vehicle
 * list to find the category title. The first Appearing call loads the viewing company into
 * CurrentAzienda, fetches any trip notice, checks for direct payment, builds the map URL and
 * prepares the company contact command. Acquista reads CurrentAzienda, so it relies on that first
 * Appearing having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class MarketplaceDetailPageViewModel : BaseViewModel
    {
        private string partenza;
        private string arrivo;
        private string data;
        private string ora;
        private string modalitaPagamento;
        private string mapUrl;
        private ICommand openAziendaInfoCommand;
        private string distanza;
        private string tempo;
        private string catTitolo;
        private string prezzoCollaboratore;
        private string dare;
        private string avere;
        private string descrizioneViaggio;
        private string numeroTrenoVolo;
        private string numeroPasseggeri;
        /// <summary>
        /// Trip shown by the page. It is read from persistence in the constructor and read again at
        /// the start of LoadViaggioInfo.
        /// </summary>
        private ViaggiModel CurrentViaggio;

        /// <summary>
        /// Backing field for DirectPayment. It is public, but change notification is raised only
        /// through the property setter.
        /// </summary>
        public bool _directPayment;
        private bool showComunicazioneViaggio;
        private string comunicazioneText;

        /// <summary>
        /// Tipo, Prezzo, ShowNote and ShowNumeroTrenoVolo are plain auto-properties that raise no
        /// change notification. They are only set in LoadViaggioInfo, which runs in the
        /// constructor, so bindings read them once.
        /// </summary>
        public string Tipo { get; set; }
        public string Partenza
        {
            get => partenza;
            set => this.RaiseAndSetIfChanged(ref partenza, value);
        }

        public string Arrivo
        {
            get => arrivo;
            set => this.RaiseAndSetIfChanged(ref arrivo, value);
        }

        public string Data
        {
            get => data;
            set => this.RaiseAndSetIfChanged(ref data, value);
        }

        public string Ora
        {
            get => ora;
            set => this.RaiseAndSetIfChanged(ref ora, value);
        }

        public string ModalitaPagamento
        {
            get => modalitaPagamento;
            set => this.RaiseAndSetIfChanged(ref modalitaPagamento, value);
        }

        public string MapUrl
        {
            get => mapUrl;
            set => this.RaiseAndSetIfChanged(ref mapUrl, value);
        }

        public ICommand AcquistaCommand { get; set; }

        public ICommand OpenAziendaInfoCommand
        {
            get { return openAziendaInfoCommand; }
            set { this.RaiseAndSetIfChanged(ref openAziendaInfoCommand, value); }
        }


        public IMelbetraPaymentAPI PaymentAPIService { get; set; }

        public string Distanza
        {
            get => distanza;
            set => this.RaiseAndSetIfChanged(ref distanza, value);
        }

        public string Tempo
        {
            get => tempo;
            set => this.RaiseAndSetIfChanged(ref tempo, value);
        }

        public string CatTitolo
        {
            get => catTitolo;
            set => this.RaiseAndSetIfChanged(ref catTitolo, value);
        }

        public string PrezzoCollaboratore
        {
            get => prezzoCollaboratore;
            set => this.RaiseAndSetIfChanged(ref prezzoCollaboratore, value);
        }

        public decimal Prezzo { get; set; }

        public string Dare
        {
            get => dare;
            set => this.RaiseAndSetIfChanged(ref dare, value);
        }

        public string Avere
        {
            get => avere;
            set => this.RaiseAndSetIfChanged(ref avere, value);
        }

        public string DescrizioneViaggio
        {
            get => descrizioneViaggio;
            set => this.RaiseAndSetIfChanged(ref descrizioneViaggio, value);
        }

        public string NumeroTrenoVolo
        {
            get => numeroTrenoVolo;
            set => this.RaiseAndSetIfChanged(ref numeroTrenoVolo, value);
        }

        public string NumeroPasseggeri
        {
            get => numeroPasseggeri;
            set => this.RaiseAndSetIfChanged(ref numeroPasseggeri, value);
        }

        public bool ShowNote { get; set; }

        public bool ShowNumeroTrenoVolo { get; set; }

        public bool DirectPayment
        {
            get => _directPayment;
            set => this.RaiseAndSetIfChanged(ref _directPayment, value);
        }

        public bool ShowComunicazioneViaggio
        {
            get => showComunicazioneViaggio;
            set => this.RaiseAndSetIfChanged(ref showComunicazioneViaggio, value);
        }

        public string ComunicazioneText
        {
            get => comunicazioneText;
            set => this.RaiseAndSetIfChanged(ref comunicazioneText, value);
        }

        public ICommand PresaVisioneCommand { get; set; }

        /// <summary>
        /// Makes the loading inside Appearing run only the first time the page appears, not when it
        /// appears again after navigating back.
        /// </summary>
        private bool firstAppear = true;
        public MarketplaceDetailPageViewModel()
        {
            // Wraps Acquista in a reactive command, so the command stays disabled while a purchase
            // is running.
            AcquistaCommand = ReactiveCommand.CreateFromTask(async () => await Acquista());
            PresaVisioneCommand = ReactiveCommand.Create(() => PresaVisioneViaggio());
            PaymentAPIService = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            LoadViaggioInfo();

        }

        /// <summary>
        /// Sends the purchase request and routes to a result page based on the "ret" value in the
        /// JSON reply. A reply with a non-success HTTP status pushes no page and ends quietly. Any
        /// exception, including a missing "ret" key or a null CurrentAzienda, shows the generic
        /// error page.
        /// </summary>
        private async Task Acquista()
        {
            // The loading dialog stays up until the using block ends, which covers the request and
            // the page push that follows it.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading())
            {
                await Task.Delay(250);
                try
                {
                    // Identifies the trip, the buying company (CurrentAzienda, set in Appearing),
                    // the vehicle category and the company that posted the trip.
                    var viaggio = new AcqViaggioCondivisoModel()
                    {
                        IDViaggio = CurrentViaggio.IDViaggio,
                        IDAzienda = CurrentAzienda.IDAzienda.Value,
                        CatMezzo = CurrentViaggio.Categoria,
                        IDAziendaOrigine = CurrentViaggio.ID_Azienda,
                    };
                    var response = await MelbetraWS.AcquisisciViaggioCondiviso(viaggio);
                    if (response.IsSuccessStatusCode)
                    {
                        var data = await response.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
                        // "Ok" means the purchase succeeded. The confirmation button replaces the
                        // whole navigation stack with a new SyncPageViewModel(false) root instead
                        // of going back.
                        if (result["ret"].Equals("Ok"))
                        {
                            //VIAGGIO ANDATO A BUON FINE
                            await Navigator.PushAsync(Build.ViewModel<ConfermaPageViewModel>(() => new ConfermaPageViewModel()
                            {
                                FirstLineText = Catalog.GetValue("AcquistoOkFirstLineText"),
                                SecondLineText = Catalog.GetValue("AcquistoOkSecondLineText"),
                                ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                                ReturnToHomeCommand = ReactiveCommand.CreateFromTask(() => Navigator
                                    .SetNewRootAsync(Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false)), true))
                            }), true);
                        }
                        else if (result["ret"].Equals("NoPremium"))
                        {
                            // The server's delay value is placed into the localized message as
                            // text, so a timeDelay of 30 becomes "30" in the subtitle. The page's
                            // contact button calls MakeCallToMelbetra.
                            var delay = result["timeDelay"].ToString();
                            var title = Catalog.GetValue("AziendaNoPremiumErrorTitle");
                            var subtitle = string.Format(Catalog.GetValue("AziendaNoPremiumDelayErrorMessage"), delay);
                            await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(title, subtitle, Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra)), true);
                        }
                        else
                        {
                            //VIAGGIO ERRORE O NON PIU DISPONIBILE
                            var title = Catalog.GetValue("AcquistoErrorText");
                            // Any other "ret" value is treated as the trip being unavailable or
                            // failing. The error page gets an empty button text and no action.
                            var subtitle = Catalog.GetValue("AcquistoErrorSecondlineText");
                            await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(title, subtitle, "", null, true)), true);
                        }
                    }
                }
                catch (Exception)
                {
                    //VIAGGIO ERRORE O NON PIU DISPONIBILE
                    var title = Catalog.GetValue("AcquistoErrorText");
                    var subtitle = Catalog.GetValue("AcquistoErrorSecondlineText");
                    await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(title, subtitle, "", null, true)), true);
                }

            }
        }

        /// <summary>
        /// Hides the trip notice once the user confirms reading it. Nothing is sent to the server.
        /// </summary>
        private void PresaVisioneViaggio()
        {
            ShowComunicazioneViaggio = false;
        }

        /// <summary>
        /// Copies the stored trip into the display properties. Nullable amounts fall back to 0 or
        /// "0".
        /// </summary>
        private void LoadViaggioInfo()
        {
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            Prezzo = CurrentViaggio.Importo ?? 0;
            PrezzoCollaboratore = CurrentViaggio.Commissione?.ToString() ?? "0";
            // Prefers Avere when it has text. For example, Avere "" and DareAvere "15.00" gives
            // Dare "15.00".
            Dare = !string.IsNullOrWhiteSpace(CurrentViaggio.Avere) ? CurrentViaggio.Avere : CurrentViaggio.DareAvere;
            Partenza = CurrentViaggio.Partenza;
            Arrivo = CurrentViaggio.Destinazione;
            Data = CurrentViaggio.Data.ToString("dd/MM/yyyy");
            Ora = CurrentViaggio.FormatOra;
            Tipo = CurrentViaggio.IsDispo ? Catalog.GetValue("BookingConfermaLabeTextTipoDisposizione") : Catalog.GetValue("BookingConfermaLabeTextTipoTransfer");
            Distanza = $"{CurrentViaggio.Tot_km} Km";
            // Formats the duration as hours and minutes only when at least one full hour is
            // present. For example, 1:05 gives "1 Ore 5 Min" and 0:45 gives "45 Min". TotalMinutes
            // is a double, so 45.5 minutes prints as "45.5 Min".
            if (CurrentViaggio.Durata.Hours > 0)
            {
                Tempo = $"{CurrentViaggio.Durata.Hours} Ore {CurrentViaggio.Durata.Minutes} Min";
            }
            else
            {
                Tempo = $"{CurrentViaggio.Durata.TotalMinutes} Min";
            }


            ModalitaPagamento = CurrentViaggio.ModalitaPagamento;
            DescrizioneViaggio = CurrentViaggio.DescrizioneViaggio;
            // The markup "<p><br></p>" is what a rich-text editor leaves for an empty paragraph,
            // so it counts as no note. The same rule applies to the train or flight number below.
            ShowNote = !string.IsNullOrWhiteSpace(DescrizioneViaggio) && !DescrizioneViaggio.Equals("<p><br></p>");
            NumeroTrenoVolo = CurrentViaggio.IndicazioneVolo;
            ShowNumeroTrenoVolo = !string.IsNullOrWhiteSpace(NumeroTrenoVolo) && !NumeroTrenoVolo.Equals("<p><br></p>");
            NumeroPasseggeri = CurrentViaggio.NumeroPersone;
            // Blocks the constructor until the vehicle list arrives, so CatTitolo is ready before
            // the page binds. If the call fails or no vehicle type matches the trip's category,
            // CatTitolo stays null.
            var mezziResult = Task.Run(async () => await ViaggiAPIService.GetListaMezzi()).Result;
            if (mezziResult.success)
            {
                var mezzi = JsonConvert.DeserializeObject<List<PreventivoModel>>(mezziResult.payload.ToString());
                if (mezzi?.Count > 0)
                {
                    var tipoMezzo = mezzi.FirstOrDefault(mez => mez.tipomezzo.id.Equals(CurrentViaggio.Categoria));
                    if (tipoMezzo != null)
                    {
                        CatTitolo = Catalog.GetValue(tipoMezzo.tipomezzo.title);
                    }
                }

            }

        }


        /// <summary>
        /// Points the map web view at the server map page for this trip. The URL passes the device
        /// OS and the id of the company that owns the trip.
        /// </summary>
        private void UpdateMap()
        {
            string aziendaid = CurrentViaggio.ID_Azienda.ToString();
            string url = $"{Globals.MelbetraViaggiAPIUrl}/Map?idviaggio={CurrentViaggio.IDViaggio}&os={Globals.DeviceOs}&idazienda={aziendaid}";
            MapUrl = url;
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            if (firstAppear)
            {
                firstAppear = false;
                // Loads the viewing company's full record. GetComunicazione, DirectPayment and
                // Acquista all read CurrentAzienda after this point.
                var storedAzienda = UserPersistence.GetStoredAzienda();
                var aziendaid = storedAzienda.Id.ToString();
                var aziendaResult = Task.Run(async () => await ViaggiAPIService.GetAziendaInfo(aziendaid)).Result;
                if (aziendaResult.success)
                {
                    CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(aziendaResult.payload.ToString());
                }

                var comunicazione = await ViaggiAPIService.GetComunicazione(CurrentViaggio.IDViaggio.ToString(), CurrentViaggio.ID_Azienda.ToString(), CurrentAzienda.IDAzienda.Value.ToString());
                // The notice panel is shown only when the server returned non-blank text. The text
                // is wrapped so the web view fits it to the screen width.
                ShowComunicazioneViaggio = !string.IsNullOrWhiteSpace(comunicazione);
                ComunicazioneText = FillHtmlWithViewport(comunicazione);

                var result = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);
                // Direct payment is on only when the check succeeds and its payload parses as a
                // boolean true, such as "True". A null result or null payload leaves it off.
                DirectPayment = result?.success == true && result.payload != null && bool.Parse(result.payload.ToString());
                if (DirectPayment)
                {
                    // For a direct-payment trip with TD equal to 2, the collaborator price shows
                    // DareAvere instead of the commission. A null TD counts as 0.
                    if (CurrentViaggio.TD.GetValueOrDefault() == 2)
                    {
                        PrezzoCollaboratore = CurrentViaggio.DareAvere;
                    }
                }
                UpdateMap();
                // Contact info goes to the collaborator when the trip has one, otherwise to the
                // company that owns the trip. If the lookup fails, OpenAziendaInfoCommand stays
                // unset.
                var idazienda = CurrentViaggio.ID_Collaboratore == null ? CurrentViaggio.ID_Azienda.ToString() : CurrentViaggio.ID_Collaboratore.Value.ToString();
                var response = await ViaggiAPIService.GetAziendaInfo(idazienda);
                if (response.success)
                {
                    var az = JsonConvert.DeserializeObject<Azienda>(response.payload.ToString());
                    OpenAziendaInfoCommand = ReactiveCommand.CreateFromTask(async () => await OpenAziendaInfo(az));
                }
                // A warning toast with a yellow background and black text is shown once, on the
                // first appearance.
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig(Catalog.GetValue("WarningViaggiExtraToastMessage"))
                {
                    BackgroundColor = System.Drawing.Color.Yellow,
                    MessageTextColor = System.Drawing.Color.Black,
                });
            }


        }
        private async Task OpenAziendaInfo(Azienda azienda)
        {
            await Navigator.PushAsync(Build.ViewModel<AziendaContactInfoViewModel>(() => new AziendaContactInfoViewModel(azienda)), true);
        }

        /// <summary>
        /// Wraps the notice fragment in a full HTML page with a viewport tag. The tag sizes content
        /// to the device width and stops zooming beyond scale 1. A null note joins as an empty
        /// body.
        /// </summary>
        private string FillHtmlWithViewport(string note)
        {
            return "<html><head><meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' ></head><body>" + note + "</body></html>";
        }
    }
}
