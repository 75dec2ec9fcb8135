/*
 * Drives the booking step where the user picks a vehicle type for the trip kept in
 * ViaggioPersistence. The constructor loads the stored trip and user. For non-admins it also reads
 * the blocked vehicle types, decides whether prices are shown net or with VAT, and decides whether
 * Flying Blue points are shown. Appearing loads the company first, then updateItemsPrice asks
 * ViaggiAPIService for a quote per vehicle type and fills TipologiaMezzi, and then the trip's
 * earlier choice is selected again. Cell commands change quantity or child seats. navigateNext
 * writes the chosen cell back into the stored trip and moves on.
 */
using Melbetra.Authentication;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.ViewModels;
using RalneTra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Drawing;

namespace Melbetra.ViewModels
{
    public class BookingSelezioneMezzoPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Image ids, as produced by FromDescToID, of vehicle types blocked in the personalized
        /// configuration; updateItemsPrice drops quotes whose tipomezzo.id is in this list. Stays
        /// empty for admins.
        /// </summary>
        private List<string> BlacklistMezzi = new List<string>();
        private bool bottomButtonVisible;
        private ObservableCollection<SelezioneMezzoModel> tipologiaMezzi;
        /// <summary>
        /// Trip being booked, loaded once in the constructor; navigateNext changes it and saves it
        /// back.
        /// </summary>
        ViaggiModel currentViaggio;
        Registration curUser;
        private bool showExtraTariffario;
        private string extraTariffario;
        private string currentPasseggero;
        private string priceIvaLabelText;
        private bool showFlyingBluePoints;
        /// <summary>
        /// True only when the user has masters and the first master's PrezzoTotaleSlaves is false;
        /// together with isAdmin it makes every price show net instead of VAT-inclusive.
        /// </summary>
        private bool isCompanyUser;
        /// <summary>
        /// When set, navigateNext pops back to the caller after saving instead of opening the
        /// confirmation page.
        /// </summary>
        private bool EditMode;
        /// <summary>
        /// Admins skip the user-based configuration, price against the trip's own company and may
        /// see and pick vehicles with a zero total.
        /// </summary>
        private bool isAdmin;
        private string flyingBlueCode;

        public bool BottomButtonVisible
        {
            get => bottomButtonVisible;
            set => this.RaiseAndSetIfChanged(ref bottomButtonVisible, value);
        }

        /// <summary>
        /// One cell per quoted vehicle type, keyed by Image; filled by updateItemsPrice with no
        /// item, while later single-cell calls only update one cell's Price and BasePrice.
        /// </summary>
        public ObservableCollection<SelezioneMezzoModel> TipologiaMezzi
        {
            get => tipologiaMezzi;
            set
            {
                this.RaiseAndSetIfChanged(ref tipologiaMezzi, value);
            }
        }
        public ICommand NavigateNextCommand { get; set; }
        public ICommand PhoneCommand { get; set; }
        public ICommand GoToTariffarioCommand { get; set; }
        public ICommand SelectMezzoCommand { get; set; }
        public ICommand BackCommand { get; internal set; }
        public bool ShowExtraTariffario 
        { 
            get => showExtraTariffario; 
            set { this.RaiseAndSetIfChanged(ref showExtraTariffario, value); } 
        }
        public string ExtraTariffario 
        {
            get => extraTariffario;
            set
            {
                this.RaiseAndSetIfChanged(ref extraTariffario, value);
            }
        }
        public string CurrentPasseggero 
        { 
            get => currentPasseggero; 
            set { this.RaiseAndSetIfChanged(ref currentPasseggero, value); } 
        }

        public string PriceIvaLabelText { get => priceIvaLabelText; set => this.RaiseAndSetIfChanged(ref priceIvaLabelText, value); }

        public bool ShowFlyingBluePoints { get => showFlyingBluePoints; set { this.RaiseAndSetIfChanged(ref showFlyingBluePoints, value); } }

        /// <summary>
        /// The stored trip and user are read here, so both must already be persisted; for
        /// non-admins curUser.userInfo is dereferenced as well.
        /// </summary>
        public BookingSelezioneMezzoPageViewModel(bool editMode = false, bool isAdmin = false)
        {
            EditMode = editMode;
            this.isAdmin = isAdmin;

            BackCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopAsync();
            });

            NavigateNextCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await navigateNext();
            });

            GoToTariffarioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GoToTariffario();
            });

            PhoneCommand = ReactiveCommand.Create(() =>
            {
                MakeCallToMelbetra();
            });

            // The tapped cell arrives as the command parameter.
            SelectMezzoCommand = ReactiveCommand.Create((SelezioneMezzoModel mezzo) =>
            {
                selectMezzo(mezzo);
            });

            currentViaggio = ViaggioPersistence.GetStoredViaggio();
            CurrentPasseggero = currentViaggio.Passeggero;
            curUser = UserPersistence.GetStoredUser();
            ShowExtraTariffario = false;
            TipologiaMezzi = new ObservableCollection<SelezioneMezzoModel>();

            if (!isAdmin)
            {
                var config = ConfigurationPersistence.GetConfigurazionePersonalizzata();
                // Blocked "Tipo Mezzo" entries carry a description, so each is mapped to an image
                // id that can be compared with tipomezzo.id; a blocked "LUXURY VAN" becomes
                // "v.png".
                BlacklistMezzi = config.Where(c => c.Nome.Equals("Tipo Mezzo") && c.Bloccato).ToList().Select(m => FromDescToID(m.Valore)).ToList();

                // A null or empty Master list means a private user.
                isCompanyUser = curUser.userInfo.Master?.Any() ?? false;
                // Only the first master decides; if it sets PrezzoTotaleSlaves the user sees
                // VAT-inclusive prices like a private user.
                if (isCompanyUser)
                    isCompanyUser = !curUser.userInfo.Master.FirstOrDefault().PrezzoTotaleSlaves;

                flyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
                ShowFlyingBluePoints = !string.IsNullOrWhiteSpace(flyingBlueCode);
            }
        }



        /// <summary>
        /// Maps an exact, upper-case description to an image file name; any other text, including a
        /// different casing, yields "x.png".
        /// </summary>
        private string FromDescToID(string valore)
        {
            if (valore == "STANDARD SEDAN") return "e.png";
            if (valore == "LUXURY SEDAN") return "s.png";
            if (valore == "LUXURY VAN") return "v.png";
            if (valore == "LUXURY BUS") return "b.png";
            if (valore == "LUXURY GREEN") return "t.png";
            return "x.png";
        }

        /// <summary>
        /// Order matters: CurrentAzienda must be loaded before updateItemsPrice, which uses its
        /// IDAzienda for the quote and its Telefono on the error pages; the earlier selection can
        /// only be restored once the cells exist.
        /// </summary>
        public override async Task Appearing()
        {
            await base.Appearing();
            FirebaseTrackerService.SendEvent("Azione Viaggio - Selezione Mezzo");

            var idAzienda = isAdmin ? currentViaggio.ID_Azienda.ToString() : curUser.idazienda;

            ViaggiResponse response = await ViaggiAPIService.GetAziendaInfo(idAzienda);
            // On failure CurrentAzienda keeps whatever value it already had.
            if (response.success)
            {
                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(response.payload.ToString());
            }

            await updateItemsPrice();
            // A trip that already has a Categoria (stored by navigateNext as the cell Image, for
            // example when editing) gets that cell selected again.
            var selectedCell = string.IsNullOrWhiteSpace(currentViaggio.Categoria) ? null : TipologiaMezzi.FirstOrDefault(m => m.Image.Equals(currentViaggio.Categoria));
            if (selectedCell != null)
            {
                BottomButtonVisible = true;

                selectedCell.IsSelected = true;
                selectedCell.Quantity = currentViaggio.Quantity;
                selectedCell.CanModifyQuantity = true;
                // navigateNext stores Importo per unit, so it is multiplied back by Quantity;
                // Importo 50 with Quantity 2 gives 100, which a private user with AliquotaIva 10
                // sees as 110.
                var price = currentViaggio.Importo * currentViaggio.Quantity;
                selectedCell.Price = $"{CurrencyHelper.GetCurrencySymbol(SettingsPersistence.GetCurrency())} {string.Format("{0:#.00}", (isCompanyUser || isAdmin ? price : applyPriceIva(price, currentViaggio.AliquotaIva)))}";
                selectedCell.ShowPrice = price > 0;

                var numSeggiolini = currentViaggio.NumSeggiolini.GetValueOrDefault();
                selectedCell.ChildSeats = numSeggiolini;
                selectedCell.HasChildSeats = numSeggiolini > 0;
            }

            if (!isAdmin)
            {
                // The tariff link is the configured PDF name under the public Tariffe path, or the
                // catalog's TariffarioUrl when none is configured.
                var pdfLink = ConfigurationPersistence.GetTariffarioPdfConfiguration()?.ToString();
                if(!string.IsNullOrEmpty(pdfLink))
                { 
                    ExtraTariffario = Melbetra.Configuration.BasePath + "public/Tariffe/" + pdfLink;
                } else
                {
                    ExtraTariffario = Catalog.GetValue("TariffarioUrl");
                }
            }
        }

        /// <summary>
        /// Adds the VAT percentage and rounds to whole units; a null rate counts as 10%. For
        /// example 100 at 22 gives 122, and 99.5 with no rate gives 109.45, shown as 109. A null
        /// price gives 0. Math.Round on decimal rounds halves to even, so 102.5 becomes 102.
        /// </summary>
        private decimal applyPriceIva(decimal? price, decimal? vat)
        {
            decimal ret = 0;
            var vatValue = vat.HasValue ? (vat.Value / 100) : 0.10M;
            if (price.HasValue)
            {
                ret = price.Value + (price.Value * vatValue);
            }

            return Math.Round(ret, 0);
        }

        /// <summary>
        /// ShowPrice is true for admins even at a zero total so they can still select the vehicle.
        /// The price text uses the same net-or-gross choice as Appearing. Each Has flag is false
        /// for a blank value or "0".
        /// </summary>
        private SelezioneMezzoModel buildSelezioneMezzoCellViewModel(PreventivoModel mezzo)
        {
            var mezzoModel = new SelezioneMezzoModel()
            {
                Title = Catalog.GetValue(mezzo.tipomezzo.title),
                ShowPrice = mezzo.totale > decimal.Zero || isAdmin,
                BasePrice = mezzo.totale,
                Price = $"{CurrencyHelper.GetCurrencySymbol(SettingsPersistence.GetCurrency())} {string.Format("{0:0.00}", (isCompanyUser || isAdmin ? mezzo.totale : applyPriceIva(mezzo.totale, mezzo.AliquotaIva)))}",
                HasBaggages = !string.IsNullOrWhiteSpace(mezzo.baggage) && !mezzo.baggage.Equals("0"),
                Baggages = mezzo.baggage,
                HasLuggages = !string.IsNullOrWhiteSpace(mezzo.luggage) && !mezzo.luggage.Equals("0"),
                Luggages = mezzo.luggage,
                HasSeats = !string.IsNullOrWhiteSpace(mezzo.seats) && !mezzo.seats.Equals("0"),
                Seats = mezzo.seats,
                Image = mezzo.tipomezzo.id,
                HasChildSeats = mezzo.childseat > 0,
                ChildSeats = mezzo.childseat,
                AddRemove = mezzo.childseat > 0 ? "delete.svg" : "add.svg",
                Description = Catalog.GetValue(mezzo.tipomezzo.id),
                Summary = mezzo.tipomezzo.summary,
                Quantity = mezzo.quantity,
                IconColor = IconColor,
                AliquotaIva = mezzo.AliquotaIva,
                DescrizioneIva = mezzo.DescrizioneIva,
                CurrencyStart = mezzo.CurrencyStart,
                CurrencyEnd = mezzo.CurrencyEnd,
                ExchangeRate = mezzo.ExchangeRate,
                ExchangeRateFromEuro = mezzo.ExchangeRateFromEuro,
                IdAliquotaNazione = mezzo.IdAliquotaNazione,
                Natura = mezzo.Natura,
                IdValutaRichiesta = mezzo.IdValutaRichiesta
            };

            // The id gets a ".png" suffix when it lacks one; Image is then the key used by
            // selection, restoring and re-pricing.
            if (!mezzoModel.Image.EndsWith(".png")) mezzoModel.Image = mezzoModel.Image + ".png";

            // Each command captures its own cell, so a tap re-prices only that vehicle type.
            mezzoModel.IncreaseQuantityCommand = ReactiveCommand.CreateFromTask(() => IncreaseDecreaseQuantity(mezzoModel, true));
            mezzoModel.DecreaseQuantityCommand = ReactiveCommand.CreateFromTask(() => IncreaseDecreaseQuantity(mezzoModel, false));
            mezzoModel.AddChildSeatCommand = ReactiveCommand.Create(() => AddChildSeat(mezzoModel));

            return mezzoModel;
        }

        /// <summary>
        /// Toggles between no child seat and exactly one. It does not re-price; ChildSeats reaches
        /// the quote only on the next quantity change, through updateItemsPrice.
        /// </summary>
        private void AddChildSeat(SelezioneMezzoModel item)
        {
            if (item.HasChildSeats)
            {
                item.AddRemove = "add.svg";
                item.ChildSeats = 0;
                item.HasChildSeats = false;
                UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ChildSeatRemovedToastMessage"))
                {
                    BackgroundColor = System.Drawing.Color.Red
                });
            }
            else
            {
                item.AddRemove = "delete.svg";
                item.ChildSeats = 1;
                item.HasChildSeats = true;
                UserDialogs.Instance.Toast(Catalog.GetValue("ChildSeatAddedToastMessage"), null);
            }
        }

        /// <summary>
        /// Decreasing stops at 1 and increasing has no upper bound here; either way the cell is
        /// re-priced, even when the quantity did not change.
        /// </summary>
        private async Task IncreaseDecreaseQuantity(SelezioneMezzoModel item, bool increasing)
        {
            if (increasing)
            {
                item.Quantity = item.Quantity + 1;
            }
            else
            {
                if (item.Quantity > 1)
                    item.Quantity = item.Quantity - 1;
            }

            await updateItemsPrice(item);
        }

        /// <summary>
        /// Without an item it builds a cell for every quote. With an item it rebuilds the request,
        /// overrides that vehicle's quantity and child seats, and updates only that cell's Price
        /// and BasePrice.
        /// </summary>
        private async Task updateItemsPrice(SelezioneMezzoModel item = null)
        {
            using (var loader = UserDialogs.Instance.Loading(""))
            {
                // The loading dialog stays visible for at least this delay before the quote
                // request starts.
                await Task.Delay(500);

                var isNewItem = item != null;
                var currentPreventivoRequest = buildCostRequest();

                if (isNewItem)
                {
                    // The quote to override is the one whose tipomezzo.id equals the cell Image.
                    var tempPreventivo = currentPreventivoRequest.preventivo.FirstOrDefault(p => p.tipomezzo.id.Equals(item.Image));
                    tempPreventivo.quantity = item.Quantity;
                    tempPreventivo.childseat = item.ChildSeats;
                }

                ViaggiResponse response = new ViaggiResponse { success = false };
                // This call is synchronous, and it needs CurrentAzienda to be set by Appearing.
                response = ViaggiAPIService.CalculateViaggio(currentPreventivoRequest, CurrentAzienda.IDAzienda.Value.ToString());
                if (response?.success == true)
                {
                    var mezzi = getMezziListFromResponse(response);

                    // The label shows the first quote's VAT rate, or 10 when there is none,
                    // rounded to a whole number, so 22.00 is shown as 22.
                    var aliquotaGeneric = mezzi?.FirstOrDefault()?.AliquotaIva ?? 10;
                    var aliquotaIvaLabel = Math.Round(aliquotaGeneric, 0);
                    PriceIvaLabelText = (isCompanyUser || isAdmin) ? string.Format(Catalog.GetValue("PriceNoIvaLabelText"), aliquotaIvaLabel) : string.Format(Catalog.GetValue("PriceNoIvaLabelTextPrivati"), aliquotaIvaLabel);

                    // The count is taken before blocked types are removed. When no quote has a
                    // positive total and the user is not an admin, this page is replaced by an
                    // error page whose button calls the company.
                    var countShowable = mezzi.Where(me => me.totale > decimal.Zero).ToList().Count;
                    if (countShowable <= 0 && !isAdmin)
                    {
                        // The loader is closed before navigating so it does not cover the error
                        // page; the using block disposes it again on exit.
                        loader?.Dispose();
                        await Navigator.PopAsync();
                        await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("WrongDataOraTitleText"), Catalog.GetValue("WrongDataOraSubtitleText"), Catalog.GetValue("ButtonContattaciText"), () =>
                       {
                           MakeCall(CurrentAzienda.Telefono);
                       }, false)));

                        return;
                    }

                    // Removal happens after the check above, so a list holding only blocked types
                    // ends up empty without showing the error page.
                    if (BlacklistMezzi.Count > 0)
                    {
                        var mezzi_to_remove = mezzi.Where(m => BlacklistMezzi.Contains(m.tipomezzo.id));
                        mezzi = mezzi.Except(mezzi_to_remove).ToList();
                    }

                    if (mezzi != null && mezzi.Any())
                    {
                        if (isNewItem)
                        {
                            var newItem = mezzi.FirstOrDefault(p => p.tipomezzo.id.Equals(item.Image));

                            // Same currency and net-or-gross format as Appearing, applied to the
                            // freshly quoted total for the whole quantity.
                            TipologiaMezzi.FirstOrDefault(p => p.Image.Equals(item.Image)).Price = $"{CurrencyHelper.GetCurrencySymbol(SettingsPersistence.GetCurrency())} {string.Format("{0:#.00}", (isCompanyUser || isAdmin ? newItem.totale : applyPriceIva(newItem.totale, newItem.AliquotaIva)))}";
                            TipologiaMezzi.FirstOrDefault(p => p.Image.Equals(item.Image)).BasePrice = newItem.totale;
                        }
                        else
                        {
                            // Each remaining quote becomes one cell, in the order the API returned
                            // them.
                            foreach (PreventivoModel mezzo in mezzi)
                            {
                                TipologiaMezzi.Add(buildSelezioneMezzoCellViewModel(mezzo));
                            }
                        }
                    }
                }
                else
                {
                    // A failed or missing response leads to the same replace-with-error-page flow,
                    // with the generic selection error texts.
                    loader?.Dispose();
                    await Navigator.PopAsync();

                    await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("BookingSelezioneMezzoErrorTitleText"), Catalog.GetValue("BookingSelezioneMezzoErrorSubtitleText"), Catalog.GetValue("ButtonContattaciText"), () =>
                    {
                        MakeCall(CurrentAzienda.Telefono);
                    }, false)));
                }
            }
        }

        /// <summary>
        /// Exactly the cells whose Image matches the tapped one become selected. Quantity is
        /// editable only when that cell shows a price, and the bottom button appears only in that
        /// case.
        /// </summary>
        private void selectMezzo(SelezioneMezzoModel selected)
        {
            foreach (SelezioneMezzoModel mezzo in TipologiaMezzi)
            {
                mezzo.IsSelected = mezzo.Image.Equals(selected.Image);
                mezzo.CanModifyQuantity = mezzo.IsSelected && mezzo.ShowPrice;
            }

            BottomButtonVisible = TipologiaMezzi.Any(mezzo => mezzo.IsSelected && mezzo.ShowPrice);
        }

        private List<PreventivoModel> getMezziListFromResponse(ViaggiResponse response)
        {
            // The payload is expected to be a JSON array of PreventivoModel quotes.
            string elencoMezziJson = response.payload.ToString();
            List<PreventivoModel> preventivoResponse = JsonConvert.DeserializeObject<List<PreventivoModel>>(elencoMezziJson);
            return preventivoResponse;
        }

        /// <summary>
        /// A new request is built on every call from the current trip, the stored user's access
        /// token and the chosen currency, so quantity overrides from a previous call are not
        /// carried over.
        /// </summary>
        private CalculateCostRequest buildCostRequest()
        {
            var storedUser = UserPersistence.GetStoredUser();
            var selectedCurrency = SettingsPersistence.GetCurrency();
            var ret = new CalculateCostRequest
            {
                viaggio = currentViaggio,
                clienteid = currentViaggio.ID_Cliente,
                aziendaid = currentViaggio.ID_Azienda,
                token = storedUser.lrm.access_token,
                currency = selectedCurrency,
                nazionePickup = currentViaggio.NazionePickup,
                nazioneDropOff = currentViaggio.NazioneDropOff
            };
            ret.InitPreventivo();
            return ret;
        }

        private async Task GoToTariffario()
        {
            await Browser.OpenAsync(ExtraTariffario, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// For non-admins the user's contact data is copied into the trip first. Then the selected
        /// cell's pricing, VAT, currency and capacity data are copied, the trip is saved, and
        /// navigation continues.
        /// </summary>
        private async Task navigateNext()
        {
            try
            {
                if (!isAdmin)
                {
                    var user = UserPersistence.GetStoredUser();
                    // An existing passenger phone is kept. The company email is preferred over the
                    // personal one for both email fields.
                    currentViaggio.CellularePasseggero = string.IsNullOrEmpty(currentViaggio.CellularePasseggero) ? user.phone : currentViaggio.CellularePasseggero;
                    currentViaggio.Email_Prenota = user.company_email ?? user.email;
                    currentViaggio.Email_cliente = user.company_email ?? user.email;
                    currentViaggio.Cliente = user.username;
                    currentViaggio.Telefono_Prenota = user.phone ?? "";
                }

                // The next button is visible only while a priced cell is selected, which is how a
                // selection is expected to exist here.
                var selectedMezzo = TipologiaMezzi.FirstOrDefault(m => m.IsSelected);

                // BasePrice is the total for the whole quantity, so it is stored per unit;
                // BasePrice 300 with Quantity 3 gives Importo 100 and Preventivo "100". Appearing
                // multiplies it back.
                currentViaggio.Preventivo = selectedMezzo.BasePrice > 0 ?
                    (selectedMezzo.BasePrice / selectedMezzo.Quantity).ToString() : "0.00";
                currentViaggio.Importo = selectedMezzo.BasePrice > 0 ?
                    selectedMezzo.BasePrice / selectedMezzo.Quantity : 0;
                currentViaggio.Quantity = selectedMezzo.Quantity;
                // Any image id containing "SUV" is stored as the plain category "SUV".
                currentViaggio.Categoria = selectedMezzo.Image.Contains("SUV") ? "SUV" : selectedMezzo.Image;
                currentViaggio.CatMezzo = selectedMezzo.Image.Contains("SUV") ? "SUV" : selectedMezzo.Image;
                currentViaggio.IDAliquota = selectedMezzo.IdAliquotaNazione;
                currentViaggio.AliquotaIva = selectedMezzo.AliquotaIva;
                currentViaggio.DescrizioneAliquotaNazione = selectedMezzo.DescrizioneIva;
                currentViaggio.NaturaAliquotaNazione = selectedMezzo.Natura;
                currentViaggio.IdValutaRichiesta = selectedMezzo.IdValutaRichiesta;
                currentViaggio.ValutaRichiesta = selectedMezzo.CurrencyStart.HasValue ? selectedMezzo.CurrencyStart.Value.ToString() : null;
                currentViaggio.CambioValutaDaEuro = selectedMezzo.ExchangeRateFromEuro;
                currentViaggio.ValutaListino = selectedMezzo.CurrencyEnd.HasValue ? selectedMezzo.CurrencyEnd.Value.ToString() : null;
                currentViaggio.CambioValutaListino = selectedMezzo.ExchangeRate;
                currentViaggio.cdc = "";
                currentViaggio.Commessa = "";
                currentViaggio.InFattura = false;
                currentViaggio.StatoCondiviso = 0;

                // Capacity limits on the trip are overwritten only when the cell has a non-blank,
                // non-"0" value; otherwise the trip keeps its earlier limits.
                if (selectedMezzo.HasSeats)
                {
                    currentViaggio.NumMaxPasseggeri = selectedMezzo.Seats;
                }

                if (selectedMezzo.HasBaggages)
                {
                    currentViaggio.NumMaxBagMano = selectedMezzo.Luggages;
                }

                if (selectedMezzo.HasLuggages)
                {
                    currentViaggio.NumMaxBagStiva = selectedMezzo.Baggages;
                }

                if (selectedMezzo.HasChildSeats)
                {
                    // Seats picked here replace the trip's stored count, since the cell already
                    // starts from it.
                    currentViaggio.NumSeggiolini = selectedMezzo.ChildSeats;
                }

                currentViaggio.Descrizione = selectedMezzo.Summary ?? "";
                currentViaggio.CatTitolo = selectedMezzo.Title;
                // The trip is saved before navigating, so the previous page in edit mode and the
                // confirmation page both read the updated trip from persistence.
                ViaggioPersistence.SaveViaggio(currentViaggio);

                if (EditMode)
                {
                    await Navigator.PopAsync();
                    return;
                }

                // A zero price for an admin only raises an alert; the flow then continues to
                // confirmation.
                if(isAdmin)
                {
                    if(currentViaggio.Importo == 0)
                    {
                        await UserDialogs.Instance.AlertAsync(Catalog.GetValue("BookingSelezioneMezzoAdminPriceZero"));
                    }
                }

                // The confirmation page becomes the new navigation root, so this page and the
                // earlier booking steps are no longer on the stack.
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoEConferma, "", isAdmin)));
            }
            catch (Exception)
            {

            }
        }
    }
}
