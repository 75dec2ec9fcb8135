/*
 * Loads per-company feature flags and theme colours from two services into the static AppSettings.
 * It then builds feature lists and Theme objects from those statics. The constructor resolves the
 * theme service, the RalneTra service and the catalog from Nostromo's default container, and it
 * takes the company id from AppSettings. Await InitSettings first if GetAziendaFeatures and
 * GetThemeFromAzienda should reflect the company's values. Before that they return the AppSettings
 * defaults: no features and the default colours.
 */
using System.Collections.Generic;
using Melbetra.Interfaces;
using Melbetra.Models;

namespace Melbetra.Handlers
{
    public class AppSettingsHandler : IAppSettingsHandler
    {
        public IThemeService ThemeService { get; set; }
        public IRalneTra RalneTraService { get; set; }
        public IAppCatalog Catalog { get; set; }
        public string ID_Azienda { get; set; }
        /// <summary>
        /// The field initializer runs before the constructor body, so the constructor can copy this
        /// value into ID_Azienda.
        /// </summary>
        private string ID_Azienda_Setting = AppSettings.ID_Azienda;

        public AppSettingsHandler()
        {
            ID_Azienda = ID_Azienda_Setting;
            // Services come from the container rather than from constructor parameters, which lets
            // the handler be created with no arguments.
            ThemeService = (IThemeService)Nostromo.Container.Default.Resolve(typeof(IThemeService));
            RalneTraService = (IRalneTra)Nostromo.Container.Default.Resolve(typeof(IRalneTra));
            Catalog = (IAppCatalog)Nostromo.Container.Default.Resolve(typeof(IAppCatalog));
        }

        public List<Feature> GetAziendaFeatures()
        {
            var features = new List<Feature>();

            // Tour is built here from catalog text, while CarRental and CarPooling use static
            // Feature instances. The list order is always Tour, CarRental, CarPooling, each
            // included only if its flag is set.
            if (AppSettings.TourVisible)
                features.Add(new Feature("Tour", Catalog.GetValue("TourTitle"), Catalog.GetValue("TourDescription"), "earth_active.png", true));

            if (AppSettings.CarRentalVisible)
                features.Add(Feature.CarRental);

            if (AppSettings.CarPoolingVisible)
                features.Add(Feature.CarPooling);

            return features;
        }

        public Theme GetThemeFromAzienda()
        {
            // Each call returns a new Theme holding the current static values. A later
            // InitSettings run does not change a Theme that was returned earlier.
            return new Theme
            {
                Primary = AppSettings.Primary,
                PrimaryDark = AppSettings.PrimaryDark,
                PrimaryDarkScuro = AppSettings.PrimaryDarkScuro,
                PrimaryDarkLight = AppSettings.PrimaryDarkLight,
                Accent = AppSettings.Accent,
                SelezioneMezzoColor = AppSettings.SelezioneMezzoColor,
                PrimaryDarkDisabled = AppSettings.PrimaryDarkDisabled,
                PrimaryDarkTextDisabled = AppSettings.PrimaryDarkTextDisabled,
                PrimaryDarkBlackTextDisabled = AppSettings.PrimaryDarkBlackTextDisabled,
                PrimaryWithAlpha006 = AppSettings.PrimaryWithAlpha006
            };
        }

        public async System.Threading.Tasks.Task InitSettings()
        {
            // The two awaits run in sequence and all AppSettings updates come after both. If
            // either call throws, AppSettings stays as it was.
            Dictionary<string, bool> feauturesActive = await RalneTraService.GetFeaturesEnabled(ID_Azienda);
            Dictionary<string, string> aziendaTheme = await ThemeService.GetThemeFromAzienda(ID_Azienda);

            // Unknown keys are ignored, and a feature that is missing from the result keeps its
            // previous flag.
            foreach (var item in feauturesActive)
            {
                switch (item.Key)
                {
                    case "Tour":
                        AppSettings.TourVisible = item.Value;
                        break;
                    case "CarRental":
                        AppSettings.CarRentalVisible = item.Value;
                        break;
                    case "CarPooling":
                        AppSettings.CarPoolingVisible = item.Value;
                        break;
                }
            }

            // Each known key overwrites its AppSettings colour; for example, an entry with key
            // Accent sets AppSettings.Accent to its value. Other keys are skipped, and missing
            // keys keep the current colour.
            foreach (var item in aziendaTheme)
            {
                switch (item.Key)
                {
                    case "Primary":
                        AppSettings.Primary = item.Value;
                        break;
                    case "PrimaryDark":
                        AppSettings.PrimaryDark = item.Value;
                        break;
                    case "PrimaryDarkScuro":
                        AppSettings.PrimaryDarkScuro = item.Value;
                        break;
                    case "PrimaryDarkLight":
                        AppSettings.PrimaryDarkLight = item.Value;
                        break;
                    case "Accent":
                        AppSettings.Accent = item.Value;
                        break;
                    case "SelezioneMezzoColor":
                        AppSettings.SelezioneMezzoColor = item.Value;
                        break;
                    case "PrimaryDarkDisabled":
                        AppSettings.PrimaryDarkDisabled = item.Value;
                        break;
                    case "PrimaryDarkTextDisabled":
                        AppSettings.PrimaryDarkTextDisabled = item.Value;
                        break;
                    case "PrimaryDarkBlackTextDisabled":
                        AppSettings.PrimaryDarkBlackTextDisabled = item.Value;
                        break;
                    case "PrimaryWithAlpha006":
                        AppSettings.PrimaryWithAlpha006 = item.Value;
                        break;
                }
            }
        }
    }
}
