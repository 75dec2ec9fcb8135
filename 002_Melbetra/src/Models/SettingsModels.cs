using System;
using System.Windows.Input;
using Melbetra.Interfaces;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.Models
{
    /// <summary>
    /// The app's colours as hex text without '#', for example "042825".
    /// </summary>
    public class Theme
    {
        public string Primary { get; set; }
        public string PrimaryDark { get; set; }
        public string PrimaryDarkScuro { get; set; }
        public string PrimaryDarkLight { get; set; }
        public string Accent { get; set; }
        public string SelezioneMezzoColor { get; set; }
        public string PrimaryDarkDisabled { get; set; }
        public string PrimaryDarkTextDisabled { get; set; }
        public string PrimaryDarkBlackTextDisabled { get; set; }
        public string PrimaryWithAlpha006 { get; set; }

        /// <summary>
        /// A new theme with the colours held in AppSettings (its defaults until InitSettings
        /// replaces them).
        /// </summary>
        public static Theme Default => new Theme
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

    /// <summary>
    /// A booking service shown as a box on the home page. Type names the service ("Transfer",
    /// "Disposizione", "Tour", "CarRental", "CarPooling"); the view-model sets Command after
    /// building the list.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class Feature : ReactiveObject
    {
        private ICommand command;

        public Feature(string type, string titolo, string descrizione, string icon, bool isEnabled)
        {
            Type = type;
            Titolo = titolo;
            Descrizione = descrizione;
            Icon = icon;
            IsEnabled = isEnabled;
        }

        public string Type { get; set; }
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
        public string Icon { get; set; }
        public bool IsEnabled { get; set; }

        [JsonIgnore]
        public ICommand Command
        {
            get => command;
            set => this.RaiseAndSetIfChanged(ref command, value);
        }

        /// <summary>
        /// A new car-rental feature, added when the company enables it.
        /// </summary>
        public static Feature CarRental =>
            new Feature("CarRental", Translate("CarRentalTitle"), Translate("CarRentalDescription"), "car.svg", true);

        /// <summary>
        /// A new car-pooling feature, added when the company enables it.
        /// </summary>
        public static Feature CarPooling =>
            new Feature("CarPooling", Translate("CarPoolingTitle"), Translate("CarPoolingDescription"), "users_icon.svg", true);

        /// <summary>
        /// The catalog text of key, or the key itself while no catalog is registered.
        /// </summary>
        private static string Translate(string key)
        {
            try
            {
                return Nostromo.Container.Default.Resolve<IAppCatalog>()?.GetValue(key) ?? key;
            }
            catch (Exception)
            {
                return key;
            }
        }
    }

    /// <summary>
    /// An entry of the side menu; Section tells which page it opens.
    /// </summary>
    public class HomePageMenuItem
    {
        public string Title { get; set; }
        public MenuItem Section { get; set; }
    }

    /// <summary>
    /// One address input of the booking form: its text, hint, icons and the commands the form
    /// runs on its events. OpenChoices makes focusing it open a choice list instead of the
    /// keyboard.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DataEntry : ReactiveObject
    {
        private string text;
        private string hint;
        private string landingIcon;
        private string trailingIcon;
        private bool isVisible;
        private bool openChoices;
        private ICommand cleanCmd;
        private ICommand focusedCmd;
        private ICommand unfocusedCmd;
        private ICommand textChangedCmd;

        public string Text
        {
            get => text;
            set => this.RaiseAndSetIfChanged(ref text, value);
        }

        public string Hint
        {
            get => hint;
            set => this.RaiseAndSetIfChanged(ref hint, value);
        }

        public string LandingIcon
        {
            get => landingIcon;
            set => this.RaiseAndSetIfChanged(ref landingIcon, value);
        }

        public string TrailingIcon
        {
            get => trailingIcon;
            set => this.RaiseAndSetIfChanged(ref trailingIcon, value);
        }

        public bool IsVisible
        {
            get => isVisible;
            set => this.RaiseAndSetIfChanged(ref isVisible, value);
        }

        public bool OpenChoices
        {
            get => openChoices;
            set => this.RaiseAndSetIfChanged(ref openChoices, value);
        }

        [JsonIgnore]
        public ICommand CleanCmd
        {
            get => cleanCmd;
            set => this.RaiseAndSetIfChanged(ref cleanCmd, value);
        }

        [JsonIgnore]
        public ICommand FocusedCmd
        {
            get => focusedCmd;
            set => this.RaiseAndSetIfChanged(ref focusedCmd, value);
        }

        [JsonIgnore]
        public ICommand UnfocusedCmd
        {
            get => unfocusedCmd;
            set => this.RaiseAndSetIfChanged(ref unfocusedCmd, value);
        }

        /// <summary>
        /// Runs with the new text as parameter.
        /// </summary>
        [JsonIgnore]
        public ICommand TextChangedCmd
        {
            get => textChangedCmd;
            set => this.RaiseAndSetIfChanged(ref textChangedCmd, value);
        }
    }

    /// <summary>
    /// Texts, link and points multiplier of the Flying Blue programme, per language. Blank texts
    /// fall back to the catalog.
    /// </summary>
    public class FlyingBlueSettingsModel
    {
        public string FlyingBlueMarketingPageBigText { get; set; }
        public string FlyingBlueMarketingPageSmallText { get; set; }
        public string FlyingBlueMarketingUrl { get; set; }
        /// <summary>
        /// Miles per currency unit of the trip price.
        /// </summary>
        public int FlyingBlueMultiplier { get; set; }
        public string FlyingBlueUpdateCodePageSmallText { get; set; }
        public string FlyingBlueViaggioConfermatoPageSmallText { get; set; }
    }

    /// <summary>
    /// Texts, link and points multiplier of the MilleMiglia programme, per language.
    /// </summary>
    public class MilleMigliaSettingsModel
    {
        public string MilleMigliaMarketingPageBigText { get; set; }
        public string MilleMigliaMarketingPageSmallText { get; set; }
        public string MilleMigliaMarketingUrl { get; set; }
        public int MilleMigliaMultiplier { get; set; }
        public string MilleMigliaUpdateCodePageSmallText { get; set; }
        public string MilleMigliaViaggioConfermatoPageSmallText { get; set; }
    }

    /// <summary>
    /// Texts, link and points multiplier of the Volare programme, per language.
    /// </summary>
    public class VolareSettingsModel
    {
        public string VolareMarketingPageBigText { get; set; }
        public string VolareMarketingPageSmallText { get; set; }
        public string VolareMarketingUrl { get; set; }
        public int VolareMultiplier { get; set; }
        public string VolareUpdateCodePageSmallText { get; set; }
        public string VolareViaggioConfermatoPageSmallText { get; set; }
    }

    /// <summary>
    /// One credit of loyalty points for a programme code.
    /// </summary>
    public class LogCurrencyAllianceModel
    {
        public decimal PuntiAccreditati { get; set; }
        /// <summary>
        /// When the points were sent, as display text.
        /// </summary>
        public string DataInvioText { get; set; }
    }

    /// <summary>
    /// One setting of the customer's personal configuration, for example Nome "Tipo Mezzo",
    /// Valore "LUXURY VAN", Bloccato true hides that category.
    /// </summary>
    public class Configurazione_Personalizzata_Cliente
    {
        public string Nome { get; set; }
        public string Valore { get; set; }
        public bool Bloccato { get; set; }
    }

    /// <summary>
    /// A trip communication the user has already seen. Only stored and cleared; no member is
    /// read.
    /// </summary>
    public class ComunicazioniVisteModel
    {
    }

    /// <summary>
    /// A group of partner companies. Groups of type "b" are not listed. The switches write
    /// AllowMarketplaceEmail and AllowMarketplacePush, then the whole group is saved.
    /// </summary>
    public class PartnerGroupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string GroupType { get; set; }
        public bool AllowMarketplaceEmail { get; set; }
        public bool AllowMarketplacePush { get; set; }
    }

    /// <summary>
    /// A vehicle category of v2/cars/categories, shown in the marketplace filter. Id is the
    /// category's image name, as ViaggiModel.CatMezzo.
    /// </summary>
    public class CategorieMezziModel
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Example { get; set; }
    }
}
