/*
 * Finds the company for a four-character code and moves on to its login page. The stored company
 * ID is checked once at construction. After that, a reactive subscription checks every
 * four-character value the user types into AziendaCode. A successful lookup saves the company,
 * refreshes AppSettingsHandler and pushes LoginPageViewModel; otherwise AziendaNonTrovata is
 * raised. Ten calls of ChangeAmbientToStagingCommand switch every API client to the staging base
 * URL.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Melbetra.Authentication;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using System.Windows.Input;
using System.Reactive;
using System.Runtime.CompilerServices;

namespace Melbetra.ViewModels
{
    public class ScegliAziendaPageViewModel : BaseViewModel
    {
        public ICommand GoNextCommand { get; set; }

        public ICommand ChangeAmbientToStagingCommand { get; set; }

        public ICommand OnboardingCommand { get; set; }

        string pivaOrRagSoc;
        public string PartitaIvaOrRagioneSociale
        {
            get => pivaOrRagSoc;
            set => this.RaiseAndSetIfChanged(ref pivaOrRagSoc, value);
        }

        bool aziendaTrovata;
        public bool AziendaTrovata
        {
            get => aziendaTrovata;
            set => this.RaiseAndSetIfChanged(ref aziendaTrovata, value);
        }

        bool aziendaNonTrovata;
        public bool AziendaNonTrovata
        {
            get => aziendaNonTrovata;
            set => this.RaiseAndSetIfChanged(ref aziendaNonTrovata, value);
        }

        /// <summary>
        /// Holds the subscription created in the constructor, which stays active while this view
        /// model lives.
        /// </summary>
        IDisposable disposable;

        string aziendaCode;
        public string AziendaCode
        {
            get => aziendaCode;
            set => this.RaiseAndSetIfChanged(ref aziendaCode, value);
        }

        /// <summary>
        /// Counts invocations of ChangeAmbientToStagingCommand for the life of this instance.
        /// </summary>
        int counterToStaging = 0;

        public bool ShowFaqButton { get; set; }

        public ScegliAziendaPageViewModel()
            : base()
        {
            ChangeAmbientToStagingCommand = ReactiveCommand.Create(ChangeAmbientToStaging);
            OnboardingCommand = ReactiveCommand.Create(GoToOnboarding);

            // Checks the stored company ID immediately, so a valid stored code can push the login
            // page without any typing.
            CheckAzienda(AppSettingsHandler.ID_Azienda);
            ShowFaqButton = true;

            // WhenAnyValue also emits the current value. Only strings of exactly four characters
            // pass: "AB12" triggers a search, while "AB1", null or "AB123" do not.
            disposable = this
                .WhenAnyValue(vm => vm.AziendaCode)
                    .Where(code => code?.Count() == 4)
                    .Subscribe(code => CheckAzienda(code));
        }

        public override Task Appearing()
        {
            // Clearing the code on each appearance gives an empty string, which fails the length
            // filter, so no search runs.
            AziendaCode = string.Empty;
            AziendaTrovata = AziendaNonTrovata = false;
            return base.Appearing();
        }

        private async Task GoToOnboarding()
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://onboarding.example/work-with-us");
            }
            catch(Exception ex)
            {

            }
        }

        private void ChangeAmbientToStaging()
        {
            counterToStaging++;
            // Uses == rather than >=, so only the tenth call switches the environment and later
            // calls do nothing.
            if(counterToStaging == 10)
            {
                Globals.IsStaging = true;
                Configuration.IsStaging = true;
                UserPersistence.SaveIsStagingAmbient();

                // Each API client recomputes its base URL after the flags above are set, so all
                // later requests go to staging.
                APIService.UpdateBaseUrlClient();
                AutistiAPIService.UpdateBaseUrlClient();
                MezziAPIService.UpdateBaseUrlClient();
                RilevazionePresenzeAPIService.UpdateBaseUrlClient();
                ViaggiAPIService.UpdateBaseUrlClient();
                AziendeAPIService.UpdateBaseUrlClient();
                ClientiAPIService.UpdateBaseUrlClient();

                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Ambiente di staging impostato"));
            }

        }

        private async Task CheckAzienda(string x)
        {
            // Clears the previous result first, so while the search runs neither the found nor the
            // not-found state is shown.
            PartitaIvaOrRagioneSociale = string.Empty;
            AziendaTrovata = AziendaNonTrovata = false;
            try
            {
                MasterInfo[] aziende = await APIService.SearchAziendaLimo(x);
                MasterInfo azienda = aziende?.FirstOrDefault();
                if (azienda != null)
                {
                    UserPersistence.SaveAzienda(azienda);
                    // Stores the searched code x, not azienda.Id. InitSettings is awaited before
                    // the name is shown.
                    AppSettingsHandler.ID_Azienda = x;
                    await AppSettingsHandler.InitSettings();

                    PartitaIvaOrRagioneSociale = azienda.RagioneSociale;

                    AziendaTrovata = true;

                    // The short pause lets the found state and company name show before the login
                    // page is pushed.
                    await Task.Delay(500);

                    await Navigator.PushAsync(Build.ViewModel(() => new LoginPageViewModel(azienda.Id.ToString(), azienda.Logo)));
                }
                else
                {
                    AziendaNonTrovata = true;
                }
            }
            catch(Exception ex)
            {

            }
        }

    }
}
