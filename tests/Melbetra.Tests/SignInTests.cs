/*
 * Drives the app end to end through a Harness: each test starts its own harness, waits for a page
 * type, takes that page's view-model, sets properties and taps commands through the harness, then
 * checks the shown page, the stored settings and the fake server's data. OpenEmailPage chains the
 * common start, from the company choice with code LIMO to the email page, through a LoginPage
 * command the caller picks. EnterCode reads the last one-time code the server recorded for an
 * address and submits it. Server data is only read inside a lock on its Sync object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.ViewModels;
using Melbetra.Views;
using Nostromo;
using Nostromo.Navigation;
using Xunit;

namespace Melbetra.Tests
{
    public class SignInTests
    {
        [Fact]
        public void ACompanyCodeOpensItsLoginWithItsFeaturesAndAnUnknownOneIsReported()
        {
            using var harness = new Harness();
            harness.WaitFor<ScegliAziendaPage>();
            var choose = harness.ViewModel<ScegliAziendaPageViewModel>();

            // An unknown code must keep the user on the company choice, so the test waits for the
            // not-found flag and then checks that ScegliAziendaPage is still shown.
            harness.Run(() => choose.AziendaCode = "ZZZZ");
            harness.Until(() => choose.AziendaNonTrovata, "the not-found message");
            Assert.IsType<ScegliAziendaPage>(harness.Run(() => harness.Phone.ShownPage));

            // TORO offers none of the extra services: the flags start on here, so that only its
            // features can turn them off.
            AppSettings.TourVisible = AppSettings.CarRentalVisible = AppSettings.CarPoolingVisible = true;
            // A known code must move on by itself to LoginPage, with no command tapped, and store
            // the company under Id 2.
            harness.Run(() => choose.AziendaCode = "TORO");
            harness.WaitFor<LoginPage>();
            Assert.Equal(2, harness.Run(() => Container.Default.Resolve<IUserPersistence>().GetStoredAzienda().Id));
            Assert.False(AppSettings.TourVisible || AppSettings.CarRentalVisible || AppSettings.CarPoolingVisible);
        }

        [Fact]
        public void AnExistingUserSignsInByEmailWithTheOneTimeCode()
        {
            using var harness = new Harness();
            var email = OpenEmailPage(harness, login => login.CmdNavToLogin);
            // CanExecute is queried inside Run, like most reads of app state here, and must be
            // false while the email is blank.
            Assert.False(harness.Run(() => email.NavigateNextCommand.CanExecute(null)), "Next runs with a blank email");

            harness.Run(() => email.Email = "mario.rossi@example.com");
            harness.Tap(() => email.NavigateNextCommand);
            harness.WaitFor<OTPPage>();
            var otp = harness.ViewModel<OTPPageViewModel>();
            // An existing address must open the code page in CompanyUserLogin mode.
            Assert.Equal(OTPMode.CompanyUserLogin, otp.Mode);

            var code = harness.Server.LastOneTimeCode("mario.rossi@example.com");
            // Picks a code that surely differs from the real one: if the server sent 111111 the
            // wrong guess is 222222, otherwise it is 111111.
            harness.Run(() => otp.OtpCode = code == "111111" ? "222222" : "111111");
            harness.Tap(() => otp.NavigateNextCommand);
            harness.Until(() => otp.ErrorVisible && !string.IsNullOrEmpty(otp.ErrorMessage), "the wrong code refused");
            // Idle lets pending work settle before the check that the refusal did not navigate
            // away from OTPPage.
            harness.Idle();
            Assert.IsType<OTPPage>(harness.Run(() => harness.Phone.ShownPage));

            harness.Run(() => otp.OtpCode = code);
            harness.Tap(() => otp.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            Assert.True(harness.ViewModel<HomePageViewModel>().IsCliente);
            lock (harness.Server.Data.Sync)
            {
                // After sign-in the server must hold a session entry whose value is 1.
                Assert.Contains(1, harness.Server.Data.Sessions.Values);
            }
        }

        [Fact]
        public void ANewUserRegistersByEmailCompletesTheProfileAndReachesHome()
        {
            using var harness = new Harness();
            var email = OpenEmailPage(harness, login => login.CmdNavToRegister);
            harness.Run(() => email.Email = "nuovo.utente@example.com");
            harness.Tap(() => email.NavigateNextCommand);
            EnterCode(harness, "nuovo.utente@example.com");

            // The new user is pending: the sync page sends it to complete the profile.
            harness.WaitFor<UserRegistrationPage>();
            var profile = harness.ViewModel<UserRegistrationPageViewModel>();
            // The countries list fills in after the page appears, so the test waits for it before
            // picking IT below.
            harness.Until(() => profile.Countries != null, "the countries");
            Assert.Equal("nuovo.utente@example.com", profile.Email);
            // The email carried over from sign-up must be shown and locked.
            Assert.False(profile.AllowEditEmail);
            // With the profile fields still blank, Save must not be executable.
            Assert.False(harness.Run(() => profile.NavigateNextCommand.CanExecute(null)), "Save runs with blank fields");
            harness.Run(() =>
            {
                profile.Name = "Nuovo";
                profile.Surname = "Utente";
                profile.SelectedCountry = profile.Countries.First(c => c.code == "IT");
                profile.Phone = "333 9876543";
            });
            harness.Tap(() => profile.NavigateNextCommand);

            harness.WaitFor<HomePage>();
            Assert.Equal("Nuovo Utente", harness.ViewModel<HomePageViewModel>().UserNameSurname);
            lock (harness.Server.Data.Sync)
            {
                var user = harness.Server.Data.UserByEmail("nuovo.utente@example.com");
                // The phone typed as 333 9876543 with country IT must be stored as +393339876543,
                // and the pending user must become active.
                Assert.Equal(("Nuovo", "Utente", "+393339876543", "active"), (user.Name, user.Surname, user.Phone, user.Status));
            }
        }

        [Fact]
        public void AnAdminDriverSwitchesHomeKeepsTheChoiceAndLogsOutLeavingStaging()
        {
            using var harness = new Harness();
            harness.WaitFor<ScegliAziendaPage>();
            var choose = harness.ViewModel<ScegliAziendaPageViewModel>();
            // Ten taps on ChangeAmbientToStagingCommand, each followed by Idle, switch the app to
            // staging; IsStaging is checked after sign-in.
            for (int i = 0; i < 10; i++)
            {
                harness.Tap(() => choose.ChangeAmbientToStagingCommand);
                harness.Idle();
            }
            var email = OpenEmailPage(harness, login => login.CmdNavToLogin);
            harness.Run(() => email.Email = "paolo.galli@limo.example");
            harness.Tap(() => email.NavigateNextCommand);
            EnterCode(harness, "paolo.galli@limo.example");

            harness.WaitFor<HomePage>();
            var home = harness.ViewModel<HomePageViewModel>();
            Assert.True(home.IsAutista && home.IsStaging);
            // Switching must turn IsAdmin on and IsAutista off.
            harness.Tap(() => home.SwitchAutistaAdminCommand);
            harness.Idle();
            Assert.True(harness.Run(() => home.IsAdmin && !home.IsAutista));

            // Restart starts the app again so the test can check that the admin choice is read
            // back from storage.
            harness.Restart();
            harness.WaitFor<HomePage>();
            home = harness.ViewModel<HomePageViewModel>();
            Assert.True(home.IsAdmin && !home.IsAutista, "the admin home is not kept for the next start");

            harness.Tap(() => home.LogoutCommand);
            // Logging out from staging asks a question; the test waits for the pending dialog and
            // answers ok.
            harness.Until(() => Acr.UserDialogs.DialogAnswers.Pending != null, "the staging question");
            Acr.UserDialogs.DialogAnswers.Answer("ok");
            // The company choice is looked for anywhere in the page history, not only as the shown
            // page.
            harness.Until(() => harness.Phone.History.OfType<ScegliAziendaPage>().Any(), "the company choice");
            harness.Idle();
            // After the ok answer both the global staging flag and the persisted staging setting
            // must be off, and no stored user may remain.
            Assert.False(harness.Run(() => Globals.IsStaging || Container.Default.Resolve<IUserPersistence>().GetIsStagingAmbient()));
            Assert.Null(harness.Run(() => Container.Default.Resolve<IUserPersistence>().GetStoredUser()));
            lock (harness.Server.Data.Sync)
            {
                // The session entry with value 5 must be gone from the server after logout.
                Assert.DoesNotContain(5, harness.Server.Data.Sessions.Values);
            }
        }

        [Fact]
        public void ThePhoneSignInSendsAgainAndTakesTheCodeSentToThePhone()
        {
            using var harness = new Harness();
            harness.WaitFor<ScegliAziendaPage>();
            var choose = harness.ViewModel<ScegliAziendaPageViewModel>();
            harness.Run(() => choose.AziendaCode = "LIMO");
            harness.WaitFor<LoginPage>();
            var login = harness.ViewModel<LoginPageViewModel>();
            // Nothing opens the phone sign-in in this version: its view-model is pushed directly.
            harness.Run(() =>
            {
                // Reads countries.json from the app package, blocking on Result inside Run, and
                // deserializes it with Json.NET into the list passed to the view-model.
                var countries = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Country>>(
                    new System.IO.StreamReader(Xamarin.Essentials.FileSystem.OpenAppPackageFileAsync("countries.json").Result).ReadToEnd());
                login.Navigator.PushAsync(Build.ViewModel(() => new NumberRegistrationPageViewModel(countries, true, "1")));
            });
            harness.WaitFor<NumberRegistrationPage>();
            var number = harness.ViewModel<NumberRegistrationPageViewModel>();
            harness.Run(() =>
            {
                number.SelectedCountry = number.Countries.First(c => c.code == "IT");
                number.PhoneNumber = "333 1112233";
            });
            harness.Tap(() => number.NavigateNextCommand);
            harness.WaitFor<OTPPage>();
            var otp = harness.ViewModel<OTPPageViewModel>();
            // The first code sent to the number is kept so the test can tell when
            // OptionalLinkCommand has made the server send a different one.
            var first = harness.Server.LastOneTimeCode("+393331112233");
            harness.Tap(() => otp.OptionalLinkCommand);
            harness.Until(() => harness.Server.LastOneTimeCode("+393331112233") != first, "a new code sent to the phone");

            // EnterCode then submits the newest code, the one from the resend.
            EnterCode(harness, "+393331112233");
            harness.WaitFor<HomePage>();
            Assert.Equal("Mario Rossi", harness.ViewModel<HomePageViewModel>().UserNameSurname);
        }

        /// <summary>From the company choice (LIMO) through LoginPage's command to the email page.</summary>
        private static EmailLoginViewModel OpenEmailPage(Harness harness, Func<LoginPageViewModel, ICommand> command)
        {
            harness.WaitFor<ScegliAziendaPage>();
            var choose = harness.ViewModel<ScegliAziendaPageViewModel>();
            harness.Run(() => choose.AziendaCode = "LIMO");
            harness.WaitFor<LoginPage>();
            var login = harness.ViewModel<LoginPageViewModel>();
            // The caller picks the LoginPage command, CmdNavToLogin or CmdNavToRegister in these
            // tests; both must lead to EmailLoginPage.
            harness.Tap(() => command(login));
            harness.WaitFor<EmailLoginPage>();
            return harness.ViewModel<EmailLoginViewModel>();
        }

        /// <summary>On the one-time code page, types the last code sent to the address and taps Next.</summary>
        private static OTPPageViewModel EnterCode(Harness harness, string address)
        {
            harness.WaitFor<OTPPage>();
            var otp = harness.ViewModel<OTPPageViewModel>();
            // The code is fetched from the server at the moment of typing, so after a resend it is
            // the newest one.
            harness.Run(() => otp.OtpCode = harness.Server.LastOneTimeCode(address));
            harness.Tap(() => otp.NavigateNextCommand);
            return otp;
        }
    }
}
