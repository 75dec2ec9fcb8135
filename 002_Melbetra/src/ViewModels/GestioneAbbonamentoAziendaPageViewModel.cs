/*
 * Backs the subscription management page for one company, using the company, its add-on
 * configuration and its credentials supplied by the caller. The two mail commands call SendMailTo
 * with a subject built from a localized template and the company name. The activation command asks
 * for confirmation and then opens the profile page as a modal. That modal's callback replaces the
 * add-ons and credentials held here and closes itself.
 */
using System;



using System.Threading.Tasks;

using System.Windows.Input;

using Acr.UserDialogs;

using Melbetra.Models;

using Melbetra.Views;

using RalneTra.Models;

using Nostromo;

using Nostromo.Interfaces;

using ReactiveUI;

using Xamarin.Forms;



namespace Melbetra.ViewModels

{

    public class GestioneAbbonamentoAziendaPageViewModel : BaseViewModel

    {

        #region Private Members

        private RalneTra.Models.Azienda _azienda;

        private AdeCredentials _adeCredentials = null;

        private ConfigurazioneAddons _addons = null;

        private bool billyPurchased;

        private bool showBilly;

        bool isPremium;

        #endregion



        #region Public Members

        public bool BillyPurchased

        {

            get => billyPurchased;

            set => this.RaiseAndSetIfChanged(ref billyPurchased, value);

        }



        public bool ShowBilly

        {

            get => showBilly;

            set => this.RaiseAndSetIfChanged(ref showBilly, value);

        }



        public bool IsPremium

        {

            get => isPremium;

            set => this.RaiseAndSetIfChanged(ref isPremium, value);

        }



        public ICommand UpgradeSubscriptionPremiumCommand { get; set; }



        public ICommand BillyInformationsCommand { get; set; }



        public ICommand ActivateBillyCommand { get; set; }

        #endregion



        #region Constructor

        public GestioneAbbonamentoAziendaPageViewModel(RalneTra.Models.Azienda azienda, ConfigurazioneAddons addons, AdeCredentials adeCredentials)

        {

            _azienda = azienda;

            _adeCredentials = adeCredentials;

            _addons = addons;



            // A null Premium counts as not premium, so the upgrade command will send its mail.
            IsPremium = azienda.Premium.GetValueOrDefault();



            // The add-on is offered only to companies whose country is exactly "Italia"; a
            // missing Nazione hides it.
            ShowBilly = "Italia".Equals(azienda.Nazione);



            UpgradeSubscriptionPremiumCommand = ReactiveCommand.CreateFromTask(() => UpgradeToPremium());

            BillyInformationsCommand = ReactiveCommand.CreateFromTask(() => AskInformationsForBilly());

            ActivateBillyCommand = ReactiveCommand.CreateFromTask(() => ActivateBilly());

        }

        #endregion



        public override async Task Appearing()

        {

            await base.Appearing();



            // Recomputed on each appearance from the current _addons, which the activation modal's
            // callback can replace. A null configuration counts as not purchased.
            BillyPurchased = _addons?.Billy ?? false;

        }



        private async Task UpgradeToPremium()

        {

            // For a company that is already premium the command runs but does nothing.
            if (!IsPremium)

            {

                await SendMailTo("info@service.example", string.Format(Catalog.GetValue("UpgradePremiumEmailSubjectText"), _azienda.Nome));

            }

        }



        private async Task AskInformationsForBilly()

        {

            // Unlike the upgrade command, this one has no guard and sends on every execution.
            await SendMailTo("info@service.example", string.Format(Catalog.GetValue("AskBillyEmailSubjectText"), _azienda.Nome));

        }



        private async Task ActivateBilly()

        {

            // Once the add-on is purchased the command does nothing. Activation only goes through
            // the confirmation and the modal below.
            if (!BillyPurchased)

            {

               

                var confirmed = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("ActivateBillyFillFieldsMessageText"));



                // Declining the confirmation leaves everything unchanged.
                if (confirmed)

                    await Navigator.PushModalAsync((IPageViewModel)Build.ViewModel<ProfiloAziendaleAdePageViewModel>(() => new ProfiloAziendaleAdePageViewModel(_azienda, _addons,_adeCredentials, async (ConfigurazioneAddons addons, AdeCredentials credentials) =>

                    {

                        // The callback receives the updated configuration and credentials, which
                        // replace this page's copies. BillyPurchased is not changed here and only
                        // picks up the new value on the next Appearing.
                        _addons = addons;

                        _adeCredentials = credentials;

                        await Navigator.PopModalAsync();

                    })));

            }

        }

    }

}
