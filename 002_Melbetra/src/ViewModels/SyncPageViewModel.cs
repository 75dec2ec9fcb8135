/*
 * Runs the startup sequence each time its page appears, then decides which screen becomes the
 * app's root. Appearing sets the UI language, toast defaults, the staging flag and the app
 * version, then fetches three sets of settings in the current language and saves each non-null
 * result. It clears the photo reminder flag and calls CheckUserAndNavigate last, so every setting
 * is in place before any page opens. That method validates the stored user through Auth.Validate
 * and routes it. Without a user or a validated OTP it opens company selection. A complete profile
 * or an admin grant leads to the home or landing page, and any other profile leads to
 * registration.
 */
using System;

using Melbetra.Services;

using Nostromo.Exceptions;

using ReactiveUI;

using System.Linq;

using System.Threading.Tasks;
using Melbetra.Authentication;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Melbetra.Models;
using Xamarin.Essentials;
using Syncfusion.Data.Extensions;
using Newtonsoft.Json;
using Xamarin.Forms;

using System.Net.Http;
using System.Security.Cryptography;

using System.Reactive;

using DynamicData;
using RestSharp;
using Nostromo;
using Nostromo.Attributes;
using Acr.UserDialogs;
using System.Globalization;

namespace Melbetra.ViewModels
{
    public class SyncPageViewModel : BaseViewModel
    {
        /// <summary>
        /// When true, an incomplete profile opens the registration page in finalize mode, even if
        /// its status is not "pending".
        /// </summary>
        private readonly bool fromRegistration;

        /// <summary>
        /// An optional page to show after a successful check; it is cleared once shown, so a later
        /// Appearing falls back to a new home page.
        /// </summary>
        private Nostromo.Interfaces.IPageViewModel LandingPage { get; set; }

        public SyncPageViewModel(bool fromRegistration = false, Nostromo.Interfaces.IPageViewModel landingpage = null)
        {
            this.fromRegistration = fromRegistration;
            this.LandingPage = landingpage;
        }

        public override async Task Appearing()
        {
            // Language is set first because the three settings requests below take
            // Catalog.GetLanguage() in lower case, for example "IT" becomes "it".
            this.SetLanguage();

            ToastConfig.DefaultActionTextColor = System.Drawing.Color.White;
            ToastConfig.DefaultBackgroundColor = System.Drawing.Color.DarkGreen;
            ToastConfig.DefaultDuration = new TimeSpan(0, 0, 4);
            ToastConfig.DefaultPosition = ToastPosition.Bottom;

            // The persisted flag is copied into both Globals and Configuration, so both read the
            // same environment.
            bool isStaging = UserPersistence.GetIsStagingAmbient();
            Globals.IsStaging = isStaging;
            Configuration.IsStaging = isStaging;

            if (Globals.DeviceOs.Equals("android"))
            {
                //versione per android
                Globals.AppVersion = Xamarin.Essentials.VersionTracking.CurrentVersion + Xamarin.Essentials.VersionTracking.CurrentBuild;

            }
            else
            {
                Globals.AppVersion = Xamarin.Essentials.VersionTracking.CurrentBuild;
            }

            // Each result is saved only when it is not null, so a null response leaves the stored
            // settings untouched.
            FlyingBlueSettingsModel fbsettings = await this.APIService.GetFlyingBlueSettings(Catalog.GetLanguage().ToLower());
            if (fbsettings != null)
            {
                SettingsPersistence.SaveFlyingBlueSettings(fbsettings);

            }

            MilleMigliaSettingsModel mmsettings = await this.APIService.GetMilleMigliaSettings(Catalog.GetLanguage().ToLower());
            if (mmsettings != null)
            {
                SettingsPersistence.SaveMilleMigliaSettings(mmsettings);

            }

            VolareSettingsModel vlsettings = await this.APIService.GetVolareSettings(Catalog.GetLanguage().ToLower());
            if (vlsettings != null)
            {
                SettingsPersistence.SaveVolareSettings(vlsettings);

            }

            // The photo reminder is marked as not yet shown on every appearance of this page.
            ConfigurationPersistence.SetPhotoReminderVisualized(false);

            await this.CheckUserAndNavigate();

        }

        private async Task CheckUserAndNavigate()
        {
            var user = await Auth.Validate(false);

            Console.WriteLine($"USER: {user}");

            if (user != null)
            {
                if (user.otp_validated)
                {
                    // Passes for an admin grant, or when name, surname, email and phone are all
                    // non-empty and the status is not "pending". A null lrm gives null, which does
                    // not equal true. A null userInfo gives a null status, which is not "pending",
                    // so that check passes.
                    if (user.lrm?.Grants.Contains("admin") == true || (!String.IsNullOrEmpty(user.name) && !String.IsNullOrEmpty(user.surname) &&
                    !String.IsNullOrEmpty(user.email) && !String.IsNullOrEmpty(user.phone) && user.userInfo?.Status != "pending"))
                    {
                        string[] apiKeys = await ViaggiAPIService.GetApiKeys(user.idazienda);
                        // The key list is replaced only when at least one key came back.
                        if (apiKeys.Any())
                        {
                            GoogleApiKeyService.SetKeyList(apiKeys);
                        }


                        Melbetra.Models.Theme theme = null;

                        if (theme == null)
                        {
                            // The theme always comes from AppSettingsHandler.GetThemeFromAzienda
                            // and is saved before it is applied to the running App.
                            theme = AppSettingsHandler.GetThemeFromAzienda();
                            ThemePersistence.SaveTheme(theme);
                        }

                        ((App)Xamarin.Forms.Application.Current).SetTheme(theme);

                        if (this.LandingPage != null)
                        {
                            // A home landing page replaces the navigation root; any other landing
                            // page is pushed above this one.
                            if (LandingPage.GetType() == typeof(HomePageViewModel))
                            {
                                await Navigator.SetNewRootAsync(this.LandingPage, true);
                            }
                            else
                            {
                                await Navigator.PushAsync(LandingPage, true);
                            }

                            LandingPage = null;
                        }
                        else
                        {
                            try
                            {
                                // Without a landing page, a new HomePageViewModel built with an
                                // empty string becomes the root.
                                await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<HomePageViewModel>(() => new HomePageViewModel("")), true);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    else
                    {
                        // UserRegistrationPageViewModel receives the negation, so a pending status
                        // or fromRegistration passes false and any other case passes true.
                        bool finalize = this.fromRegistration || (user.userInfo?.Status == "pending");

                        await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<Melbetra.ViewModels.UserRegistrationPageViewModel>(() => new UserRegistrationPageViewModel(!finalize)), true);
                    }
                }
                else
                {
                    await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<Melbetra.ViewModels.ScegliAziendaPageViewModel>(() => new Melbetra.ViewModels.ScegliAziendaPageViewModel()), true);
                }
            }
            else
            {
                await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<Melbetra.ViewModels.ScegliAziendaPageViewModel>(() => new Melbetra.ViewModels.ScegliAziendaPageViewModel()), true);
            }
        }

        /// <summary>
        /// The language chosen in the profile, else the device's. Only English, Italian and French
        /// are supported; any other language falls back to "EN". The code is upper-cased first, so
        /// "it" becomes "IT".
        /// </summary>
        private void SetLanguage()
        {
            // Only the device culture is upper-cased: a stored setting is used as saved, so a
            // stored "it" matches none of the codes below and falls back to "EN".
            string deviceLanguage = SettingsPersistence.GetLanguageSetting() ?? System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();

            // string.Equals with one argument compares ordinally and is case-sensitive, so only
            // exact upper-case codes match.
            if (deviceLanguage.Equals("EN") || deviceLanguage.Equals("IT") || deviceLanguage.Equals("FR"))
            {
                Nostromo.Data.Settings.Catalog.SetLanguage(deviceLanguage);
            }
            else
            {
                Nostromo.Data.Settings.Catalog.SetLanguage("EN");
            }
        }

    }
}
