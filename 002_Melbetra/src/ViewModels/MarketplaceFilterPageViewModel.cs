/*
 * Drives a marketplace filter screen for the trip held in ViaggioPersistence. The user picks
 * vehicle categories and provinces, then chooses partner companies to share the trip with. On
 * first appearance it loads categories, provinces and partner groups once, and later appearances
 * reuse them. Two paths lead to the same company picker: MarketplaceNext queries partners by the
 * selected categories, while SearchGroup lists partner groups and ConfirmGroup loads the chosen
 * group's companies. Each picker is a modal SearchListPageViewModel whose confirm callback
 * receives the chosen items as objects, and ConfirmAziende then pushes the review page with the
 * companies and a filter model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DynamicData;
using FFImageLoading.Forms;
using Melbetra.Models;
using Melbetra.Views;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Syncfusion.XForms.ProgressBar;

namespace Melbetra.ViewModels
{
    public class MarketplaceFilterPageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// Full province list offered in the province picker; it stays empty if the province call
        /// reports failure.
        /// </summary>
        public List<ProvinciaModel> Province = new List<ProvinciaModel>();
        private List<CategorieMezziViewModel> categorieMezzi;
        /// <summary>
        /// Companies returned by the latest partner query, rebuilt on each MarketplaceNext call.
        /// </summary>
        private List<AziendaModel> AziendeFiltrate = new List<AziendaModel>();
        /// <summary>
        /// Guards Appearing so the remote loads run only once per view model, even when the page
        /// appears again after a modal closes.
        /// </summary>
        private bool firstAppear = true;

        public ICommand AddProvCommand { get; set; }

        public ObservableCollection<ProvinciaModel> selectedProv;
        public ObservableCollection<ProvinciaModel> SelectedProv
        {
            get => selectedProv;
            set => this.RaiseAndSetIfChanged(ref selectedProv, value);
        }

        public List<CategorieMezziViewModel> CategorieMezzi
        {
            get => categorieMezzi;
            set => this.RaiseAndSetIfChanged(ref categorieMezzi, value);
        }

        private bool showSearchgroupButton;
        public bool ShowSearchgroupButton
        {
            get => showSearchgroupButton;
            set => this.RaiseAndSetIfChanged(ref showSearchgroupButton, value);
        }

        public ICommand SearchGroupCommand { get; set; }

        /// <summary>
        /// Partner groups of the trip's company with type "b" removed; null until the first
        /// Appearing completes.
        /// </summary>
        private List<PartnerGroupModel> gruppi;

        /// <summary>
        /// Read once in the constructor, so later changes to the stored trip are not seen by this
        /// view model.
        /// </summary>
        private ViaggiModel CurrentViaggio { get; set; }

        public MarketplaceFilterPageViewModel()
        {
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            SelectedProv = new ObservableCollection<ProvinciaModel>();
            AddProvCommand = ReactiveCommand.CreateFromTask(async () => AddProvincia());
            NavigateNextCommand = ReactiveCommand.CreateFromTask(async () => await MarketplaceNext());
            SearchGroupCommand = ReactiveCommand.CreateFromTask(async () => await SearchGroup());
            ButtonAvantiText = Catalog.GetValue("MarketplaceCercaText");
            Title = Catalog.GetValue("MarketplaceHeaderText");
            TitleFirstLine = Catalog.GetValue("MarketplaceFilterFirstLineText");
            TitleSecondLine = Catalog.GetValue("MarketplaceFilterSecondLineText");
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            if (firstAppear)
            {
                var lista = await MezziAPIService.GetCategorie();
                CategorieMezzi = lista.Select(m => new CategorieMezziViewModel(m)).ToList();
                // Preselects the trip's stored category so it starts checked; the match is an
                // exact Id comparison.
                if (!string.IsNullOrWhiteSpace(CurrentViaggio.CatMezzo))
                {
                    CategorieMezzi.FirstOrDefault(m => m.Id.Equals(CurrentViaggio.CatMezzo)).IsSelected = true;
                }

                // The province call is synchronous and returns a success flag with a JSON payload,
                // which is deserialized only when the flag is set.
                var response = APIService.GetProvince();
                if (response.success)
                {
                    Province = JsonConvert.DeserializeObject<List<ProvinciaModel>>(response.payload.ToString());
                }

                var gruppiResults = await APIService.GetGruppiCollaboratori(CurrentViaggio.ID_Azienda.ToString());
                gruppi = gruppiResults;
                // Keeps groups whose type is null or anything other than "b" after lower-casing,
                // so both "B" and "b" are dropped.
                gruppi = gruppi.Where(g => g.GroupType?.ToLower().Equals("b") != true).ToList();
                // The group search button is shown only if at least one group survives the filter.
                ShowSearchgroupButton = gruppi?.Any() == true;
                firstAppear = false;
            }
        }

        private async Task SearchGroup()
        {
            using (UserDialogs.Instance.Loading(string.Empty))
            {
                await Task.Delay(500);
                // Opens a single-selection picker searched and labeled by Name and keyed by Id;
                // with no groups nothing opens.
                if (gruppi?.Any() == true)
                {
                    var searchModel = Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(PartnerGroupModel), Catalog.GetValue("PartnerGroupSearchTitle"), gruppi.Cast<object>().ToList(), SelectionMode.Single, ConfirmGroup, new List<string> { "Name" }, "Id", "Name"));
                    await Navigator.PushModalAsync(searchModel, true);
                }
            }
        }

        public async Task AddProvincia()
        {
            // Multi-selection picker over every loaded province, searched, keyed and labeled by
            // the Provincia field.
            var searchModel = Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(ProvinciaModel), Catalog.GetValue("ProvinceSearchTitle"), Province.Cast<object>().ToList(), SelectionMode.Multi, ConfirmProvincia, new List<string> { "Provincia" }, "Provincia", "Provincia"));
            await Navigator.PushModalAsync(searchModel, true);
        }

        private void ConfirmProvincia(List<object> obj)
        {
            var elements = obj.ConvertAll(x => (ProvinciaModel)x);
            // Except yields distinct items not already selected according to ProvinciaComparer, so
            // a province picked twice or picked again later is added only once.
            SelectedProv.AddRange(elements.Except(SelectedProv, new ProvinciaComparer()));
        }

        private List<string> PopulateCategorie()
        {
            // Ids of the checked categories; an empty list when none is checked.
            var categorieSelezionate = CategorieMezzi.Where(m => m.IsSelected).Select(m => m.Id).ToList();
            return categorieSelezionate;
        }

        public async Task MarketplaceNext()
        {
            using (UserDialogs.Instance.Loading(string.Empty))
            {
                await Task.Delay(500);
                // This query filters only by category: provinces, votes and languages are sent
                // empty and the vehicle id as "-1".
                GetCollaboratoriModel gcm = new GetCollaboratoriModel
                {
                    IDViaggio = CurrentViaggio.IDViaggio,
                    Categorie = PopulateCategorie(),
                    Voti = new List<int>(),
                    Lingue = new List<string>(),
                    IDMezzo = "-1",
                    Province = new List<string>()
                };
                var collaboratoriResults = await APIService.GetCollaboratoriGis(gcm, CurrentViaggio.ID_Azienda.ToString());
                CollaboratoriModel collaboratori = collaboratoriResults;
                // A null result ends the flow with no picker, leaving only the loading overlay to
                // close.
                if (collaboratori != null)
                {
                    // Each company arrives as a key-value map; a missing key leaves the model
                    // default, a null value becomes an empty string, and idAzienda must parse as
                    // an int or int.Parse throws.
                    AziendeFiltrate = collaboratori.Aziende?.Select(a =>
                    {
                        var azienda = new AziendaModel();
                        if (a.ContainsKey("idAzienda"))
                            azienda.IDAzienda = int.Parse(a["idAzienda"].ToString());
                        if (a.ContainsKey("nome"))
                            azienda.Nome = a["nome"]?.ToString() ?? "";
                        if (a.ContainsKey("cellulare"))
                            azienda.Cellulare = a["cellulare"]?.ToString() ?? "";
                        if (a.ContainsKey("telefono"))
                            azienda.Telefono = a["telefono"]?.ToString() ?? "";
                        if (a.ContainsKey("email"))
                            azienda.Email = a["email"]?.ToString() ?? "";
                        if (a.ContainsKey("pIva"))
                            azienda.PIva = a["pIva"]?.ToString() ?? "";
                        return azienda;
                    }).ToList() ?? new List<AziendaModel>();

                    // Multi-selection picker keyed by IDAzienda and searched and labeled by Nome.
                    var searchModel = Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(AziendaModel), Catalog.GetValue("AziendeSearchTitle"), AziendeFiltrate.Cast<object>().ToList(), SelectionMode.Multi, ConfirmAziende, new List<string> { "Nome" }, "IDAzienda", "Nome"));
                    await Navigator.PushModalAsync(searchModel, true);
                }
            }
        }

        /// <summary>
        /// Confirm callback shared by the category path and the group path; it is async void
        /// because the picker invokes it with a plain list.
        /// </summary>
        private async void ConfirmAziende(List<object> obj)
        {
            var elements = obj.ConvertAll(x => (AziendaModel)x);
            // Unlike the query in MarketplaceNext, this model carries the selected province names,
            // Diretto false and a null vehicle id, and it travels with the chosen companies to the
            // review page.
            var ProvSelezionate = SelectedProv.Select(p => p.Provincia).ToList();
            GetCollaboratoriModel gcm = new GetCollaboratoriModel
            {
                Diretto = false,
                IDViaggio = CurrentViaggio.IDViaggio,
                Categorie = PopulateCategorie(),
                Voti = new List<int>(),
                Lingue = new List<string>(),
                IDMezzo = null,
                Province = ProvSelezionate
            };
            await Navigator.PushAsync(Build.ViewModel<MarketplaceReviewPageViewModel>(() => new MarketplaceReviewPageViewModel(elements, gcm)), true);
        }

        private async void ConfirmGroup(List<object> obj)
        {
            var elements = obj.ConvertAll(x => (PartnerGroupModel)x);
            // The group picker is single-selection, so only the first confirmed item is used.
            var gruppoSelezionato = elements.FirstOrDefault();
            var aziendeResults = await APIService.GetCollaboratoriGruppo(gruppoSelezionato.Id.ToString(), CurrentViaggio.ID_Azienda.ToString());
            List<AziendaModel> aziende = aziendeResults;
            // A null or empty company list shows the NoAziendeInGruppo alert instead of a picker.
            if (aziende?.Any() == true)
            {
                var searchModel = Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(AziendaModel), Catalog.GetValue("AziendeSearchTitle"), aziende.Cast<object>().ToList(), SelectionMode.Multi, ConfirmAziende, new List<string> { "Nome" }, "IDAzienda", "Nome"));
                await Navigator.PushModalAsync(searchModel, true);
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("NoAziendeInGruppo"));
            }
        }
    }
}
