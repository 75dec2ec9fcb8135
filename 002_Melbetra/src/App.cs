/*
 * Picks the first screen to show from a landing choice, a trip id and a redirect URL, then shows
 * it behind a sync page that becomes the main page. Marketplace tries a shared-trip lookup and
 * then a second lookup. DettaglioViaggio loads the trip for the stored company. WebView opens the
 * URL, and any other choice goes to the home page. A trip that is found is saved through the trip
 * persistence service before its view model is built. Any exception while choosing falls back to
 * the home view model.
 */
namespace Melbetra
{
    public partial class App : global::Xamarin.Forms.Application, Nostromo.Interfaces.IPageNavigator, Melbetra.Interfaces.IPopupNavigation
    {
        /// <summary>
        /// Each value picks a branch in SetLandingAsync; HomePage has no branch of its own and
        /// reaches the final else, as any unlisted value would.
        /// </summary>
        public enum LandingPages
        {
            HomePage = 0,
            Marketplace = 1,
            DettaglioViaggio = 2,
            WebView = 3,
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await, so the caller cannot
        /// wait for the main page to be replaced.
        /// </summary>
        public async void SetLandingAsync(App.LandingPages landingchoice, string viaggioId, string redirectUrl)
        {
            // Every branch, and the outer catch, assigns this before the sync page is built.
            Nostromo.Interfaces.IPageViewModel landing = null;
            try
            {
                if (landingchoice == App.LandingPages.Marketplace)
                {
                    Melbetra.Interfaces.IMelbetraWS webService = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IMelbetraWS>();
                    Melbetra.Interfaces.IViaggioPersistence persistence = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IViaggioPersistence>();
                    Melbetra.Interfaces.IAppCatalog catalog = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IAppCatalog>();
                    global::Melbetra.ViaggiModel viaggioResult = null;

                    try
                    {
                        // int.Parse throws on a null, blank or non-numeric id, and the empty catch
                        // swallows it. For viaggioId "" both lookups throw, viaggioResult stays
                        // null, and the blank check below picks the list page; for "abc" both
                        // lookups throw but the id is not blank, so the Oops page is shown.
                        viaggioResult = await webService.GetViaggioCondiviso(int.Parse(viaggioId));
                    }
                    catch (System.Exception)
                    {
                    }

                    // The second lookup runs only when the first threw or returned null.
                    if (viaggioResult == null)
                    {
                        try
                        {
                            viaggioResult = await webService.GetViaggioPrisalix(int.Parse(viaggioId));
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    // A trip that has ID_Collaboratore set, or a non-blank id with no trip found,
                    // ends on the Oops page below.
                    if (viaggioResult != null && !viaggioResult.ID_Collaboratore.HasValue)
                    {
                        persistence.SaveViaggio(viaggioResult);
                        landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.MarketplaceDetailPageViewModel>(() =>
                        {
                            return new Melbetra.ViewModels.MarketplaceDetailPageViewModel();
                        }));
                    }
                    else if (string.IsNullOrWhiteSpace(viaggioId))
                    {
                        landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.MarketplaceListPageViewModel>(() =>
                        {
                            return new Melbetra.ViewModels.MarketplaceListPageViewModel();
                        }));
                    }
                    else
                    {
                        landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.OopsPageViewModel>(() =>
                        {
                            return new Melbetra.ViewModels.OopsPageViewModel(catalog.GetValue("ViaggioGiàCompratoTitle"), catalog.GetValue("ViaggioGiàCompratoText"), "", null, false);
                        }));
                    }
                }
                else if (landingchoice == App.LandingPages.DettaglioViaggio)
                {
                    Melbetra.Interfaces.IMelbetraViaggiAPI RalneTra = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IMelbetraViaggiAPI>();
                    Melbetra.Interfaces.IViaggioPersistence persistence = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IViaggioPersistence>();
                    Melbetra.Interfaces.IUserPersistence userPersistence = Nostromo.Container.Default.Resolve<Melbetra.Interfaces.IUserPersistence>();
                    global::Melbetra.ViaggiModel viaggioResult = null;

                    try
                    {
                        // If GetStoredAzienda returns null, reading Id throws; that exception and
                        // any parse or web error are swallowed, and the check below then sends the
                        // user home.
                        int irAziendaId = userPersistence.GetStoredAzienda().Id;
                        viaggioResult = await RalneTra.GetViaggio(int.Parse(viaggioId), irAziendaId);
                    }
                    catch (System.Exception)
                    {
                    }

                    // When the trip cannot be loaded, this falls back to home rather than showing
                    // an error. GetViaggio gives an empty trip (id 0) when it cannot load one.
                    if (viaggioResult == null || viaggioResult.IDViaggio == 0)
                    {
                        landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.HomePageViewModel>(() =>
                        {
                            return new Melbetra.ViewModels.HomePageViewModel("");
                        }));
                    }
                    else
                    {
                        persistence.SaveViaggio(viaggioResult);
                        landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.BookingConfermaViewModel>(() =>
                        {
                            return new Melbetra.ViewModels.BookingConfermaViewModel(Melbetra.Interfaces.RiepilogoViaggioMode.RiepilogoAutista, "", false);
                        }));
                    }
                }
                else if (landingchoice == App.LandingPages.WebView)
                {
                    // redirectUrl is passed on as given, including null.
                    landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.GenericWebViewWrapperPageViewModel>(() =>
                    {
                        return new Melbetra.ViewModels.GenericWebViewWrapperPageViewModel(redirectUrl);
                    }));
                }
                else
                {
                    landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.HomePageViewModel>(() =>
                    {
                        return new Melbetra.ViewModels.HomePageViewModel("");
                    }));
                }
            }
            catch (System.Exception)
            {
                landing = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.HomePageViewModel>(() =>
                {
                    return new Melbetra.ViewModels.HomePageViewModel("");
                }));
            }

            global::Melbetra.ViewModels.SyncPageViewModel sync = Nostromo.Build.ViewModel(new System.Func<global::Melbetra.ViewModels.SyncPageViewModel>(() =>
            {
                // The lambda reads landing after it has been assigned above, so the sync view
                // model gets the chosen view model.
                return new Melbetra.ViewModels.SyncPageViewModel(false, landing);
            }));
            // The view is built from the sync view model and bound to it, and its navigator is set
            // to this App before ReplaceMainPage shows it.
            global::Xamarin.Forms.Page page = Nostromo.Build.View<global::Xamarin.Forms.Page>(sync);
            page.BindingContext = sync;
            sync.Navigator = this;
            ReplaceMainPage(page);
        }
    }
}
