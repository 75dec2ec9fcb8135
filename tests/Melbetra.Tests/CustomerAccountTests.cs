/*
 * Drives the signed-in customer's account screens end to end through a test harness. Each test
 * signs a seeded user in, opens a page from the home menu or pushes its view-model, and acts
 * through commands, bound properties or the page's own controls. It then checks both the
 * view-model and the harness's server data. Answers for dialogs, media picks and scans are queued
 * in static queues before the action that consumes them, and the device log records launcher,
 * mail, dialer and browser calls for the assertions. The private helpers at the end wrap the
 * recurring steps: menu selection, row taps, pushes, typing, and the profile photo blob in Azure
 * storage.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.ViewModels;
using Melbetra.ViewModels.Volare;
using Melbetra.Views;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Nostromo;
using Nostromo.Navigation;
using Plugin.Connectivity;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using MenuItem = Melbetra.Models.MenuItem;

namespace Melbetra.Tests
{
    /// <summary>A customer's trip history and invoices, billing data, profile, company link, loyalty codes and contacts.</summary>
    public class CustomerAccountTests
    {
        /// <summary>
        /// The customer account most tests sign in as; the assertions below find this customer as
        /// Customer(101) and as User(1) in the server data.
        /// </summary>
        private const string Mario = "mario.rossi@example.com";

        [Fact]
        public void TripHistoryListsBothTabsOpensATripAndTheInvoicePdf()
        {
            using var harness = Harness.SignedIn(Mario);
            // Cleared first so the launcher entry looked up at the end can only come from this
            // test's invoice tap.
            DeviceLog.Clear();
            OpenMenu(harness, MenuItem.StoricoViaggi);
            harness.WaitFor<StoricoViaggiPage>();
            var history = harness.ViewModel<StoricoViaggiPageViewModel>();
            // The order asserted is the order the view-model lists the trips, not id order: ended
            // trips 1002 then 1001, open trips 1006, 1003, 1058, 1010.
            Assert.Equal(new[] { 1002, 1001 }, harness.Run(() => history.ViaggiConclusi.Select(v => v.Id).ToArray()));
            Assert.Equal(new[] { 1006, 1003, 1058, 1010 }, harness.Run(() => history.ViaggiNonConclusi.Select(v => v.Id).ToArray()));

            // The ended-trips tab is selected before the row tap, so the list bound to
            // ViaggiConclusi is the one on screen.
            harness.Tap(() => history.SelectViaggiConclusiCommand);
            // Index 1 is trip 1001, the second entry of the ended list asserted above.
            TapItem(harness, history.ViaggiConclusi, 1);
            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            // The summary's departure must match the server trip's Partenza, and its Arrivo must
            // match the trip's Destinazione.
            Assert.Equal(harness.Server.Data.Trip(1001).Partenza, summary.Partenza);
            Assert.Equal(harness.Server.Data.Trip(1001).Destinazione, summary.Arrivo);

            harness.Tap(() => summary.BackCommand);
            harness.WaitFor<StoricoViaggiPage>();
            // The row model is read from the live list after coming back, so the button state
            // checked is the one the history page shows.
            StoricoViaggioModel invoiced = harness.Run(() => history.ViaggiConclusi.Single(v => v.Id == 1001));
            Assert.True(invoiced.ShowFatturaButton);
            harness.Tap(() => invoiced.DownloadInvoiceCommand);
            // The invoice counts as opened once the launcher was asked to open a file whose name
            // ends with the invoice number FT-0001.
            harness.Until(() => DeviceLog.Entries.Any(e => e.Action == "Launcher.OpenFile" && e.Target.EndsWith("Fattura_FT-0001.pdf")), "the invoice opened");
            // The last matching entry's Target is the local path of the downloaded file.
            string file = DeviceLog.Entries.Last(e => e.Action == "Launcher.OpenFile").Target;
            // The file starts with the PDF signature, so the saved content is a PDF document.
            Assert.StartsWith("%PDF", File.ReadAllText(file));
        }

        [Fact]
        public void BillingDataAreSavedAndTheFormGoesBack()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.Fatturazione);
            harness.WaitFor<DatiFatturazionePage>();
            var billing = harness.ViewModel<DatiFatturazionePageViewModel>();
            // The stored billing data must be loaded first, so the address edit below is applied
            // on top of the loaded values.
            harness.Until(() => billing.RagioneSociale == "Mario Rossi", "the stored billing data");

            harness.Run(() => billing.Indirizzo = "Via Manzoni 12");
            // NavigateNext saves the form; the test then expects the home page.
            harness.Tap(() => billing.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            // The server's billing record for customer 101 holds the new address, read by its key.
            Assert.Equal("Via Manzoni 12", harness.Server.Data.Customer(101).Billing.Value<string>("Indirizzo"));
        }

        [Fact]
        public void BillingDataCannotBeSavedWithAFieldMissing()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.Fatturazione);
            harness.WaitFor<DatiFatturazionePage>();
            var billing = harness.ViewModel<DatiFatturazionePageViewModel>();
            harness.Until(() => billing.RagioneSociale == "Mario Rossi", "the stored billing data");

            // Each field the form needs, left blank, keeps Save off.
            foreach (string field in new[] { "RagioneSociale", "Citta", "Indirizzo", "Provincia", "Cap", "Nazione" })
            {
                // Reflection lets one loop drive every required property by name; a name the
                // view-model lacks gives a null property and fails at GetValue.
                var property = typeof(DatiFatturazionePageViewModel).GetProperty(field);
                // The loaded value is kept so it can be put back after the blank check.
                string value = harness.Run(() => (string)property.GetValue(billing));
                // A single space, not an empty string, so the rule being exercised must treat
                // whitespace-only text as missing.
                harness.Run(() => property.SetValue(billing, " "));
                harness.Until(() => !billing.NavigateNextCommand.CanExecute(null), $"Save off without {field}");
                harness.Run(() => property.SetValue(billing, value));
                // Restoring the value must turn Save back on before the next field is blanked, so
                // each field is tested on its own.
                harness.Until(() => billing.NavigateNextCommand.CanExecute(null), $"Save on with {field}");
            }

            // A VAT number stands for the tax code; with neither, Save is off.
            harness.Run(() => { billing.CodiceFiscale = ""; billing.PartitaIva = "IT12345670151"; });
            // The tax code is cleared first, so only the VAT number can be turning Save on.
            harness.Until(() => billing.NavigateNextCommand.CanExecute(null), "Save on with a VAT number");
            harness.Run(() => billing.PartitaIva = "");
            // With every other field restored and both codes cleared, only the tax-code rule can
            // be turning Save off.
            harness.Until(() => !billing.NavigateNextCommand.CanExecute(null), "Save off with no tax code or VAT number");
        }

        [Fact]
        public void TaxCodePagesRejectAShortCodeAndSendXForNonEuCustomers()
        {
            using var harness = Harness.SignedIn(Mario);
            harness.WaitFor<HomePage>();
            bool tripSaved = false;
            // The pushed view-model gets a delegate that only records that the trip save was
            // requested; the non-EU choice is expected to call it.
            Push(harness, () => new DettagliCodiceFiscaleViewModel { SaveViaggioDelegateAsync = () => { tripSaved = true; return Task.CompletedTask; } });
            harness.WaitFor<DettagliCodiceFiscalePage>();
            var details = harness.ViewModel<DettagliCodiceFiscaleViewModel>();
            // The page must first show the code loaded from the server, which is sixteen
            // characters long.
            harness.Until(() => details.CodiceFiscale == "RSSMRA80A01F205X", "the stored tax code");

            // With its two spaces this value is sixteen characters long, like the loaded code, but
            // fourteen once trimmed; the page must still refuse it, so the length is judged on the
            // trimmed text.
            harness.Run(() => details.CodiceFiscale = " RSSMRA80A01F20 ");
            harness.Tap(() => details.NavigateNextCommand);
            // Nothing new is expected to appear, so the test waits for the app to go idle and then
            // checks that the same page is still shown.
            harness.Idle();
            Assert.IsType<DettagliCodiceFiscalePage>(harness.Run(() => harness.Phone.ShownPage));
            // The refused value never reached the server: the stored code is unchanged.
            Assert.Equal("RSSMRA80A01F205X", TaxCode(harness));

            // The field holds the loaded code again: the non-EU choice still sends X.
            harness.Run(() => details.CodiceFiscale = "RSSMRA80A01F205X");
            // NavigateExtra is the non-EU choice; it sends X in place of the code in the field.
            harness.Tap(() => details.NavigateExtraCommand);
            harness.WaitFor<HomePage>();
            Assert.True(tripSaved);
            Assert.Equal("X", TaxCode(harness));

            // The second tax-code page then saves a full code, replacing the X stored a moment
            // ago.
            Push(harness, () => new CodiceFiscalePageViewModel());
            harness.WaitFor<CodiceFiscalePage>();
            var taxCode = harness.ViewModel<CodiceFiscalePageViewModel>();
            harness.Run(() => taxCode.CodiceFiscale = "RSSMRA80A01F205X");
            harness.Tap(() => taxCode.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            Assert.Equal("RSSMRA80A01F205X", TaxCode(harness));
        }

        [Fact]
        public void TheProfileSavesNamePhotoCurrencyAndNotificationLanguage()
        {
            using var harness = Harness.SignedIn(Mario);
            // The photo blob is deleted before the test, so PhotoVisible starts false and the
            // bytes read later can only be the ones this test uploads.
            CloudBlockBlob stored = NoPhoto("cliente_1_101.jpg");
            OpenMenu(harness, MenuItem.Profilo);
            ProfiloPage page = harness.WaitFor<ProfiloPage>();
            var profile = harness.ViewModel<ProfiloPageViewModel>();
            Assert.False(profile.PhotoVisible);

            // The pencil beside the name opens the field; leaving it saves the name.
            harness.Run(() =>
            {
                // The pencil is the entry's only sibling in its StackLayout. Its single tap
                // recognizer is fired as a user's tap would be, and Type then focuses, fills and
                // unfocuses the entry.
                var entry = page.FindByName<Entry>("entryName");
                View pencil = ((StackLayout)entry.Parent).Children.Single(v => v != entry);
                ((TapGestureRecognizer)pencil.GestureRecognizers.Single()).SendTapped(pencil);
                Type(entry, "Marione");
            });
            // The save on leaving the field reaches User(1)'s name on the server.
            harness.Until(() => harness.Server.Data.User(1).Name == "Marione", "the name saved");

            // A unique temporary name keeps repeated runs from sharing one file.
            string photo = Path.Combine(Path.GetTempPath(), $"melbetra-face-{Guid.NewGuid():N}.jpg");
            // A few fixed bytes are enough, since the test only compares them byte for byte with
            // the stored blob.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            // Both queues are emptied so that the queued photo and the dialog choice "1" are the
            // first answers TakePhoto consumes.
            MediaAnswers.Clear();
            DialogAnswers.Clear();
            MediaAnswers.Enqueue(photo);
            DialogAnswers.Enqueue("1");
            harness.Tap(() => profile.TakePhotoCommand);
            harness.Until(() => profile.PhotoVisible, "the photo shown");
            // The blob in storage holds exactly the bytes of the file that was picked.
            Assert.Equal(File.ReadAllBytes(photo), Bytes(stored));
            File.Delete(photo);

            // The currency is chosen by its display string; the settings persistence reports USD
            // straight away, with no wait.
            harness.Run(() => profile.SelectedValuta = "$ - USD");
            Assert.Equal(ValuteListini.USD, Container.Default.Resolve<ISettingsPersistence>().GetCurrency());
            harness.Run(() => profile.NotificationLanguageSelected = "Italiano");
            // The notification language is stored in the customer's configuration under
            // NotificationLanguage as "IT".
            harness.Until(() => harness.Server.Data.Customer(101).Config["NotificationLanguage"].ToString() == "IT", "the notification language saved");
        }

        [Fact]
        public void ChangingTheAppLanguageRestartsTheAppInIt()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.Profilo);
            ProfiloPage page = harness.WaitFor<ProfiloPage>();
            var profile = harness.ViewModel<ProfiloPageViewModel>();
            // The picker offers three languages in the order it, en, fr, and the session starts in
            // en.
            Assert.Equal(new[] { "it", "en", "fr" }, profile.Languages.Select(l => l.code));
            Assert.Equal("en", profile.SelectedLanguage.code);

            // The language label opens the picker; the user picks Italian and saves.
            harness.Run(() =>
            {
                var picker = page.FindByName<Syncfusion.SfPicker.XForms.SfPicker>("picker");
                Label label = ((Grid)picker.Parent).Children.OfType<Label>().Single();
                ((TapGestureRecognizer)label.GestureRecognizers.Single()).SendTapped(label);
                Assert.True(picker.IsOpen);
                picker.SelectedItem = profile.Languages.Single(l => l.code == "it");
                picker.IsOpen = false;
            });
            DialogAnswers.Clear();
            // The ok answer confirms the question raised by UpdateLanguage.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => profile.UpdateLanguageCommand);
            harness.WaitFor<HomePage>();
            // The page just before the new home is SyncPage, so the app went through its sync page
            // again before coming back.
            Assert.IsType<SyncPage>(harness.Run(() => harness.Phone.History[harness.Phone.History.Count - 2]));
            // The app catalog now reports IT.
            Assert.Equal("IT", Container.Default.Resolve<IAppCatalog>().GetLanguage());
            // The profile menu entry's title now reads in Italian, so the menu was rebuilt from
            // the new catalog.
            Assert.Equal("Profilo", harness.Run(() => harness.ViewModel<HomePageViewModel>().MenuItems.Single(m => m.Section == MenuItem.Profilo).Title));
        }

        [Fact]
        public void OnlyACustomerMayDeleteTheAccount()
        {
            // A driver signs in first and sees no delete button; his harness is disposed before
            // the customer signs in, so the two sessions never run at once.
            using (var driver = Harness.SignedIn("luca.verdi@limo.example"))
            {
                OpenMenu(driver, MenuItem.Profilo);
                driver.WaitFor<ProfiloPage>();
                Assert.False(driver.ViewModel<ProfiloPageViewModel>().ShowDeleteUserButton);
            }

            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.Profilo);
            harness.WaitFor<ProfiloPage>();
            var profile = harness.ViewModel<ProfiloPageViewModel>();
            Assert.True(profile.ShowDeleteUserButton);
            DialogAnswers.Clear();
            // The ok answer confirms the deletion question raised by DeleteUser.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => profile.DeleteUserCommand);
            harness.WaitFor<ScegliAziendaPage>();
            // After deletion the app shows ScegliAziendaPage and the server no longer has user 1.
            Assert.Null(harness.Server.Data.User(1));
        }

        [Fact]
        public void ACustomerAsksToJoinACompanyFoundBySearch()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.UtenteAzienda);
            harness.WaitFor<RichiestaUtenteAziendalePage>();
            var link = harness.ViewModel<RichiestaUtenteAziendaleViewModel>();

            // Under 3 characters nothing is searched.
            harness.Run(() => link.PartitaIvaOrRagioneSociale = "AC");
            // The sleep gives a delayed search time to run before no hint is asserted; without it
            // the check could pass only because the search had not started yet.
            Thread.Sleep(1500);
            harness.Idle();
            Assert.False(harness.Run(() => link.AnyHint));

            harness.Run(() => link.PartitaIvaOrRagioneSociale = "ACM");
            // Three characters start the search.
            harness.Until(() => link.AnyHint, "the companies found");
            // Next stays off until a hint has been chosen.
            Assert.False(link.NavigateNextCommand.CanExecute(null));
            TapItem(harness, link.Hints, 0);
            harness.Tap(() => link.NavigateNextCommand);
            harness.WaitFor<ConfermaPage>();
            // A pending request of kind "utente" from customer 101 to master 100 is now on the
            // server.
            Assert.Contains(harness.Server.Data.AssociationRequests, r => r.IdCliente == 101 && r.IdMaster == 100 && r.Kind == "utente" && r.Stato == "pending");

            // Asked again: the server's sentence is shown as it comes.
            harness.Tap(() => harness.ViewModel<ConfermaPageViewModel>().ReturnToHomeCommand);
            harness.WaitFor<HomePage>();
            OpenMenu(harness, MenuItem.UtenteAzienda);
            harness.WaitFor<RichiestaUtenteAziendalePage>();
            link = harness.ViewModel<RichiestaUtenteAziendaleViewModel>();
            harness.Run(() => link.PartitaIvaOrRagioneSociale = "ACM");
            harness.Until(() => link.AnyHint, "the companies found");
            TapItem(harness, link.Hints, 0);
            harness.Tap(() => link.NavigateNextCommand);
            // The second request for the same company is refused: the page stays and ErrorMessage
            // carries the server's text.
            harness.Until(() => link.ErrorMessage == "The request has already been sent", "the request refused");
        }

        [Fact]
        public void AScannedMasterCodeLinksTheCustomerButAShortCodeOrNoNetworkDoNot()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, MenuItem.UtenteAzienda);
            harness.WaitFor<RichiestaUtenteAziendalePage>();
            var link = harness.ViewModel<RichiestaUtenteAziendaleViewModel>();

            // ACME0 has five characters; setting it must not start the link, so the same page is
            // still shown.
            harness.Run(() => link.AziendaMasterCode = "ACME0");
            harness.Idle();
            Assert.IsType<RichiestaUtenteAziendalePage>(harness.Run(() => harness.Phone.ShownPage));

            ZXing.Mobile.ScanAnswers.Clear();
            // The scanner answers with a six-character code, consumed by the QR reader command.
            ZXing.Mobile.ScanAnswers.Enqueue("ACME01");
            // With connectivity off, the scanned code leads to OopsPage and the customer gets no
            // master.
            CrossConnectivity.Current.IsConnected = false;
            try
            {
                harness.Tap(() => link.OpenQRCodeReaderCommand);
                harness.WaitFor<OopsPage>();
                Assert.Null(harness.Server.Data.Customer(101).IdClienteMaster);
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later tests offline.
                CrossConnectivity.Current.IsConnected = true;
            }

            // Back on the page, the code read is checked again.
            harness.Phone.Back();
            // Now online, the code read by the scan links customer 101 to master 100 and the
            // confirmation page opens.
            harness.WaitFor<ConfermaPage>();
            Assert.Equal(100, harness.Server.Data.Customer(101).IdClienteMaster);
        }

        [Fact]
        public void ALoyaltyCodeIsStoredThroughThePartnershipPagesAndABlankOneDoesNothing()
        {
            using var harness = Harness.SignedIn(Mario);
            harness.WaitFor<HomePage>();
            // This page is pushed through the shown page's view-model rather than reached from the
            // menu.
            Push(harness, () => new PartnershipsListPageViewModel(false));
            harness.WaitFor<PartnershipsListPage>();
            harness.Tap(() => harness.ViewModel<PartnershipsListPageViewModel>().GoToFlyingBluePageCommand);
            harness.WaitFor<FlyingBlueInitialPageView>();
            harness.Tap(() => harness.ViewModel<FlyingBlueInitialPageViewModel>().NavigateNextCommand);
            harness.WaitFor<FlyingBlueInsertCodePageView>();
            var insert = harness.ViewModel<FlyingBlueInsertCodePageViewModel>();

            // Next with no code typed: the page stays and no FlyingBlueCode key is written.
            harness.Tap(() => insert.NavigateNextCommand);
            harness.Idle();
            Assert.IsType<FlyingBlueInsertCodePageView>(harness.Run(() => harness.Phone.ShownPage));
            Assert.False(harness.Server.Data.Customer(101).Config.ContainsKey("FlyingBlueCode"));

            harness.Run(() => insert.FlyingBlueCode = "1234567890");
            harness.Tap(() => insert.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            // The typed code is stored under FlyingBlueCode in customer 101's configuration.
            Assert.Equal("1234567890", harness.Server.Data.Customer(101).Config["FlyingBlueCode"].ToString());
        }

        [Fact]
        public void ALoyaltyCodeShowsItsPointsAndReplacingItAsksFirst()
        {
            // A second customer, found as Customer(102) in the assertions, who already has a code
            // for the first loyalty programme.
            using var harness = Harness.SignedIn("giulia.bianchi@acme.example");
            // The local configuration must hold the existing code before the pages that read it
            // are opened.
            harness.Until(() => Container.Default.Resolve<IConfigurationPersistence>().GetConfigurationValue("MilleMigliaCode") == "MM4455667", "the customer's configuration");
            Push(harness, () => new MilleMigliaInitialPageViewModel());
            harness.WaitFor<MilleMigliaInitialPageView>();
            harness.Tap(() => harness.ViewModel<MilleMigliaInitialPageViewModel>().NavigateNextCommand);
            harness.WaitFor<MilleMigliaUpdateCodePageView>();
            var update = harness.ViewModel<MilleMigliaUpdateCodePageViewModel>();
            harness.Until(() => update.HasPoints, "the points");
            // The update page lists two point entries for that code.
            Assert.Equal(2, update.PointLogs.Count);
            // A new code saved, then the first one again: the server holds the first one.
            foreach (string code in new[] { "MM7788990", "MM4455667" })
            {
                harness.Tap(() => update.EditCodeCommand);
                harness.Run(() => update.MilleMigliaCode = code);
                harness.Tap(() => update.UpdateMilleMigliaCodeCommand);
                // EditMode turns off once the save completes, which is the signal that the server
                // call returned.
                harness.Until(() => !update.EditMode, "the code saved");
                Assert.Equal(code, harness.Server.Data.Customer(102).Config["MilleMigliaCode"].ToString());
            }

            Push(harness, () => new VolareInsertCodePageViewModel());
            harness.WaitFor<VolareInsertCodePageView>();
            var volare = harness.ViewModel<VolareInsertCodePageViewModel>();
            harness.Run(() => volare.VolareCode = "12345678");
            DialogAnswers.Clear();
            // Cancel answers the question raised when a code of another loyalty programme already
            // exists; the stored code must stay.
            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => volare.NavigateNextCommand);
            harness.Idle();
            Assert.Equal("MM4455667", harness.Server.Data.Customer(102).Config["MilleMigliaCode"].ToString());

            // A fresh ok answer is queued for the second tap.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => volare.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            Assert.Equal("12345678", harness.Server.Data.Customer(102).Config["VolareMembershipNumber"].ToString());
            // Confirming stores the new membership number and clears the other programme's code to
            // an empty string.
            Assert.Equal("", harness.Server.Data.Customer(102).Config["MilleMigliaCode"].ToString());
        }

        [Fact]
        public void ContactUsMailsOrCallsTheCompanyAndTheTermsOpenInTheBrowser()
        {
            using var harness = Harness.SignedIn(Mario);
            var company = harness.Server.Data.Company(1);
            // Cleared so that the mail, dialer and browser entries checked below can only come
            // from this test.
            DeviceLog.Clear();

            OpenMenu(harness, MenuItem.Contattaci);
            harness.WaitFor<AskPage>();
            // Response 0 composes a mail to the company's address, and the app goes back home.
            TapItem(harness, harness.ViewModel<AskPageViewModel>().Responses, 0);
            harness.WaitFor<HomePage>();
            Assert.Contains(DeviceLog.Entries, e => e.Action == "Email.Compose" && e.Target == company.Email);

            OpenMenu(harness, MenuItem.Contattaci);
            harness.WaitFor<AskPage>();
            // Response 1 opens the dialer on the company's mobile number, and the app goes back
            // home.
            TapItem(harness, harness.ViewModel<AskPageViewModel>().Responses, 1);
            harness.WaitFor<HomePage>();
            Assert.Contains(DeviceLog.Entries, e => e.Action == "PhoneDialer.Open" && e.Target == company.Cellulare);

            OpenMenu(harness, MenuItem.TerminiCondizioni);
            // The terms page opens in the browser at a file whose name ends with
            // _terms_conditions.html.
            harness.Until(() => DeviceLog.Entries.Any(e => e.Action == "Browser.Open" && e.Target.EndsWith("_terms_conditions.html")), "the terms opened");
        }

        /// <summary>
        /// Reads the tax code stored in customer 101's billing record.
        /// </summary>
        private static string TaxCode(Harness harness) => harness.Server.Data.Customer(101).Billing.Value<string>("CodiceFiscale");

        /// <summary>Picks an entry of the home page's menu, as a user does.</summary>
        private static void OpenMenu(Harness harness, MenuItem section)
        {
            // Waits for the home page first, so the selection is never made on a page that is
            // still leaving.
            HomePage home = harness.WaitFor<HomePage>();
            // Selecting the item on the page's ListView named menu goes through the page's own
            // selection handling rather than straight to the view-model.
            harness.Run(() => home.FindByName<ListView>("menu").SelectedItem = harness.ViewModel<HomePageViewModel>().MenuItems.Single(m => m.Section == section));
        }

        /// <summary>Taps the row at that index of the shown page's list of those items.</summary>
        private static void TapItem(Harness harness, IEnumerable items, int index) =>
            harness.Run(() => harness.Phone.ShownPage.Descendants().OfType<ListView>().Single(l => l.ItemsSource == items).NotifyRowTapped(index, null));

        /// <summary>Opens a page that nothing in the app opens, through its own view-model.</summary>
        private static void Push<T>(Harness harness, Func<T> create) where T : BaseViewModel =>
            harness.Run(() => ((BaseViewModel)harness.Phone.ShownPage.BindingContext).Navigator.PushAsync(Build.ViewModel(create)));

        /// <summary>Types into a field: it takes the focus, gets the text and leaves the focus.</summary>
        private static void Type(InputView field, string text)
        {
            // IsFocused is read-only, so the focus changes are set through its property key as a
            // renderer would set them; the unfocus is the step the profile page reacts to.
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            field.Text = text;
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>A photo in the app's storage, removed if there.</summary>
        private static CloudBlockBlob NoPhoto(string name)
        {
            // The storage account comes from the MELBETRA_STORAGE environment variable; Parse
            // throws if the variable is unset.
            CloudBlobContainer container = CloudStorageAccount.Parse(Environment.GetEnvironmentVariable("MELBETRA_STORAGE")).CreateCloudBlobClient().GetContainerReference("appdata");
            CloudBlockBlob photo = container.GetBlockBlobReference(name);
            // Deleting up front means a later download can only find what the test itself caused
            // to be uploaded.
            photo.DeleteIfExistsAsync().GetAwaiter().GetResult();
            return photo;
        }

        private static byte[] Bytes(CloudBlockBlob blob)
        {
            var bytes = new MemoryStream();
            // The whole blob is downloaded into memory and returned as one byte array.
            blob.DownloadToStreamAsync(bytes).GetAwaiter().GetResult();
            return bytes.ToArray();
        }
    }
}
