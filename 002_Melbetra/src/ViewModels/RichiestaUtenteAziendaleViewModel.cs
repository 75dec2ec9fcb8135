/*
 * Lets a user ask to be linked to a company in one of two ways. The first is searching by VAT
 * number or company name and picking one of the returned hints. The second is typing or scanning a
 * six-character master code. Typing feeds a sampled, cancellable search whose results drive Hints
 * and AnyHint. Picking a hint copies its name into the search text and enables
 * NavigateNextCommand. Master code changes are watched only between Appearing and Disappearing and
 * trigger automatic association. Both paths end in NavigateToHome, which shows a confirmation page
 * either pushed onto the stack or as the new root.
 */
using Acr.UserDialogs;
using Melbetra.Authentication;
using Melbetra.ViewModels;
using Nostromo.Navigation;
using Nostromo;
using Plugin.Connectivity;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Models;
using Melbetra.Interfaces;
using Xamarin.Essentials;
using ZXing.Mobile;
using Xamarin.Forms;
using System.Threading;

namespace Melbetra.ViewModels;

public class RichiestaUtenteAziendaleViewModel : BaseRegistrationViewModel
{
    private string pivaOrRagSoc;
    /// <summary>
    /// A selection survives only while the search text equals its RagioneSociale; any other text
    /// clears it.
    /// </summary>
    MasterInfo? selectedMasterInfo = null;

    private string? aziendaMasterCode;

    /// <summary>
    /// Company id from the stored user, or "1" when that is null; it is passed to both search and
    /// association requests.
    /// </summary>
    private string _idazienda;

    public Registration User { get; set; }

    public string PartitaIvaOrRagioneSociale
    {
        get => pivaOrRagSoc;
        set => this.RaiseAndSetIfChanged(ref pivaOrRagSoc, value);
    }
    public MasterInfo? SelectedMasterInfo
    {
        get => selectedMasterInfo;
        set => this.RaiseAndSetIfChanged(ref selectedMasterInfo, value);
    }

    public string AziendaMasterCode
    {
        get => aziendaMasterCode;
        set => this.RaiseAndSetIfChanged(ref aziendaMasterCode, value);
    }

    readonly ObservableAsPropertyHelper<bool> anyHint;
    public bool AnyHint => anyHint.Value;


    readonly ObservableAsPropertyHelper<bool> itemSelected;
    public bool ItemSelected => itemSelected.Value;

    readonly ObservableAsPropertyHelper<bool> itemNotSelected;
    public bool ItemNotSelected => itemNotSelected.Value;

    readonly ObservableAsPropertyHelper<MasterInfo[]> hints;
    public MasterInfo[] Hints => hints.Value;



    readonly IDisposable disposable;
    readonly bool fromRegistration;
    /// <summary>
    /// True only when the page was opened from registration, the same flag that picks push versus
    /// new root in NavigateToHome.
    /// </summary>
    public bool CanSkipPage { get; }

    public IRalneTra Api { get; set; }

    public ICommand IgnoraCommand { get; }
    public ICommand OpenQRCodeReaderCommand { get; }

    public RichiestaUtenteAziendaleViewModel(bool fromRegistration = false)
    {
        CanSkipPage = fromRegistration;

        TitleFirstLine = Catalog.GetValue("RichiestaUtenteAziendaleTitle");
        ButtonAvantiText = Catalog.GetValue("ButtonAvantiText");
        
        _idazienda = UserPersistence.GetStoredUser().idazienda ?? "1";

        NavigateNextCommand = ReactiveCommand.CreateFromTask(() => RequestAndNavigate(), this.WhenAnyValue(vm => vm.SelectedMasterInfo).Select(mi => mi != null));
        // Skips association entirely and makes the sync page the new root.
        IgnoraCommand = ReactiveCommand.CreateFromTask(() => Navigator.SetNewRootAsync(Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false)), true));

        // Samples the text every 0.75 s. Text shorter than 3 characters yields an empty array
        // without calling the server, for example "ab" gives [] while "abc" searches. Switch drops
        // the previous inner search when a new sample arrives, which cancels its FromAsync token.
        // Publish().RefCount() shares one pipeline between Hints and AnyHint, so each sample
        // issues a single request.
        var requestedHints = this.WhenAnyValue(_ => _.PartitaIvaOrRagioneSociale)
            .Sample(TimeSpan.FromSeconds(0.75))
            .Select(x => (x ?? "").Length < 3 ? Observable.Return(new MasterInfo[] { }) : Observable.FromAsync(ct => requestHints(x, ct)))
            .Switch()
            .Publish()
            .RefCount();
        
        var subscriptions = new CompositeDisposable();
        
        // Compares against the backing field. When a hint is picked, its name is written into the
        // text, this filter sees a match, and the pick is kept.
        this.WhenAnyValue(_ => _.PartitaIvaOrRagioneSociale)
            .Where(x => x != selectedMasterInfo?.RagioneSociale)
            .Subscribe(x =>
            {
                SelectedMasterInfo = null;
            })
            .DisposeWith(subscriptions);

        // Results are moved to the UI thread before updating Hints. A null result from a cancelled
        // search is passed through as is.
        hints = requestedHints
            .ObserveOn(RxApp.MainThreadScheduler)
            .ToProperty(this, x => x.Hints)
            .DisposeWith(subscriptions);

        // A null or empty result makes AnyHint false.
        anyHint = requestedHints
            .Select(x => x != null && x.Any())
            .ToProperty(this, x => x.AnyHint)
            .DisposeWith(subscriptions);

        itemSelected = this.WhenAnyValue(x => x.SelectedMasterInfo)
            .Select(x => x != null)
            .ToProperty(this, x => x.ItemSelected)
            .DisposeWith(subscriptions);

        itemNotSelected = this.WhenAnyValue(x => x.SelectedMasterInfo)
            .Select(x => x == null)
            .ToProperty(this, x => x.ItemNotSelected)
            .DisposeWith(subscriptions);

        // Writing the name back into the search text also starts a new search for that name on the
        // next sample.
        this.WhenAnyValue(x => x.SelectedMasterInfo)
            .Where(mi => mi != null)
            .Subscribe(mi =>
            {
                PartitaIvaOrRagioneSociale = mi.RagioneSociale;
            }).DisposeWith(subscriptions);

        disposable = subscriptions;
        this.fromRegistration = fromRegistration;

        OpenQRCodeReaderCommand = ReactiveCommand.CreateFromTask(() => readQrCode());

        OptionLink = Catalog.GetValue("AziendaNonConvenzionataLinkContattaci");
        OptionalLinkCommand = ReactiveCommand.CreateFromTask(() => SendMailConvenzioneAzienda());
    }

    /// <summary>
    /// Subscription to AziendaMasterCode, alive only while the page is visible so a code set
    /// elsewhere does not trigger association.
    /// </summary>
    IDisposable? token;
    public override async Task Appearing()
    {
        await base.Appearing();
        var user = await Auth.Validate(false);
        // WhenAnyValue emits the current value at once, so a code already set before the page
        // appears is checked immediately.
        token = this.WhenAnyValue(vm => vm.AziendaMasterCode)
            .Subscribe(async x => { await CheckMasterCodeAndNavigate(x); });
    }

    public override Task Disappearing()
    {
        token?.Dispose();
        token = null;
        return base.Disappearing();
    }

    /// <summary>
    /// Returns null whenever cancellation was requested, before or after the call, so a superseded
    /// search neither shows an error nor replaces newer hints. A failure that was not cancelled
    /// shows the exception message and returns an empty array.
    /// </summary>
    async Task<MasterInfo[]> requestHints(string x, CancellationToken ct)
    {
        ErrorMessage = "";
        if (ct.IsCancellationRequested)
            return null;

        try
        {
            var vv = await APIService.SearchAzienda(x, _idazienda, ct);
            return vv;
        }
        catch (Exception e)
        {
            if (!ct.IsCancellationRequested)
                ErrorMessage = e.Message;
        }

        if (ct.IsCancellationRequested)
            return null;

        return new MasterInfo[] { };
    }

    async Task SendMailConvenzioneAzienda()
    {
        try
        {
            // Any failure to open the mail composer, unsupported or otherwise, is swallowed and
            // the page stays as it is.
            await Xamarin.Essentials.Email.ComposeAsync(Catalog.GetValue("AziendaNonConvenzionataSubject"), string.Empty, "info@azienda.example");
        }
        catch (Xamarin.Essentials.FeatureNotSupportedException)
        {
            // Email is not supported on this device
        }
        catch (Exception)
        {
            // Some other exception occurred
        }
    }

    async Task RequestAndNavigate()
    {
        ErrorMessage = string.Empty;
        // Starts as a failure so an exception in the request leaves the user on this page with the
        // error shown.
        var res = new RegistrationResponse { success = false };
        using (UserDialogs.Instance.Loading())
        {
            try
            {
                res = await APIService.RichiestaAssociazioneUtenteAziendale(SelectedMasterInfo, _idazienda);

                if (!res.success)
                {
                    ErrorMessage = res.message;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        // Navigation happens only after the loading dialog is disposed.
        if (res.success)
        {
            await NavigateToHome();
        }
    }

    async Task NavigateToHome()
    {
        if (fromRegistration)
        {
            // From registration, the confirmation page is pushed and its button leads to the sync
            // page. Otherwise it replaces the root and keeps its default return-home command and
            // button text.
            await Navigator.PushAsync(Build.ViewModel(() => new ConfermaPageViewModel
            {
                FirstLineText = Catalog.GetValue("CompanyElaborazione"),
                SecondLineText = Catalog.GetValue("CompanyInvieremoQuandoAbilitato"),
                ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                ReturnToHomeCommand = ReactiveCommand.CreateFromTask(() => Navigator.SetNewRootAsync(Build.ViewModel(() => new SyncPageViewModel(false)), true))
            }), true);
        }
        else
        {
            await Navigator.SetNewRootAsync(Build.ViewModel(() => new ConfermaPageViewModel
            {
                FirstLineText = Catalog.GetValue("CompanyElaborazione"),
                SecondLineText = Catalog.GetValue("CompanyInvieremoQuandoAbilitato")
            }), true);
        }
    }

    public async Task readQrCode()
    {
        string resultat = string.Empty;

        // Without permission it asks once and, if granted, calls itself again, which then takes
        // the scan branch. A refusal ends silently.
        if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
        {
            if (await Permissions.RequestAsync<Permissions.Camera>() == PermissionStatus.Granted)
                await readQrCode();
        }
        else
        {
            var scanner = new MobileBarcodeScanner();
            try
            {
                var result = await scanner.Scan(
                    new MobileBarcodeScanningOptions
                    {
                        DisableAutofocus = false,
                        TryHarder = false,
                        UseNativeScanning = false
                    });
                // A cancelled scan gives a null result and an empty string, leaving the code
                // unchanged. A non-blank result sets AziendaMasterCode, which fires the Appearing
                // subscription.
                resultat = result?.Text ?? "";
                if (!string.IsNullOrWhiteSpace(resultat))
                {
                    AziendaMasterCode = resultat;
                }
            }
            catch (Exception)
            {

            }
        }
    }

    private async Task CheckMasterCodeAndNavigate(string? code)
    {
        // Only a code of exactly 6 characters is acted on. For example, a 5-character partial
        // entry does nothing and shows no error.
        if (!string.IsNullOrEmpty(code) && code.Length == 6)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                string title = Catalog.GetValue("OfflineTitle");
                string subtitle = Catalog.GetValue("OfflineSubtitle");
                // Offline, an error page is pushed instead of calling the server.
                await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, "", null, true)), true);
            }
            else
            {
                var res = new RegistrationResponse { success = false };
                using (UserDialogs.Instance.Loading())
                {
                    await Task.Delay(500);
                    res = await APIService.RichiestaAutoAssociazioneUtenteAziendale(code);
                }

                if (res.success)
                {
                    await NavigateToHome();
                }
                else
                {
                    // The error is set through the main thread because this method runs from the
                    // AziendaMasterCode subscription.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { ErrorMessage = Catalog.GetValue(res.message); });
                }
            }
        }
    }

    public bool PasswordIsValid()
    {
        try
        {
            return true;
        }
        catch
        {
            return false;
        }
    }
}
