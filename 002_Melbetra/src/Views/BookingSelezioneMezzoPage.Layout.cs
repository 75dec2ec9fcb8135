/*
 * Builds the page in code: a two-row grid with a formatted title on top, and a list bound to
 * TipologiaMezzi whose second row also holds a bottom-anchored stack for the tariff link, price
 * and next button.
 */
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    public partial class BookingSelezioneMezzoPage : ViewPage
    {
        /// <summary>
        /// Also registered in the page's name scope as "listview".
        /// </summary>
        private ListView listview;

        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            var grid = new Grid();
            grid.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_BookingSelezioneMezzoGridContainerPadding");
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var titleText = new FormattedString();
            titleText.Spans.Add(CreateTitleSpan("Montserrat", "BookingSelezioneMezzoTitleFirstLineText"));
            titleText.Spans.Add(CreateTitleSpan("MontserratBold", "BookingSelezioneMezzoTitleFirstLineTextBold"));
            titleText.Spans.Add(CreateTitleSpan("Montserrat", "BookingSelezioneMezzoTitleSecondLineText"));

            var titleLabel = new Label { FormattedText = titleText };
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoLabelTitleMargin");
            grid.Children.Add(titleLabel);

            listview = new ListView
            {
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None
            };
            Grid.SetRow(listview, 1);
            listview.SetBinding(ListView.ItemsSourceProperty, "TipologiaMezzi");

            listview.ItemTemplate = new DataTemplate(CreateMezzoCell);

            var footer = new BoxView { BackgroundColor = Color.Transparent };
            footer.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_BookingSelezioneMezzoListViewFooterHeight");
            listview.Footer = footer;
            grid.Children.Add(listview);

            var bottomLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(bottomLayout, 1);

            var extraTariffarioLabel = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate("ExtraTariffario"),
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            extraTariffarioLabel.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoButtonAvantiMargin");
            extraTariffarioLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            extraTariffarioLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            extraTariffarioLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowExtraTariffario");
            var tariffarioTap = new TapGestureRecognizer();
            tariffarioTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToTariffarioCommand");
            extraTariffarioLabel.GestureRecognizers.Add(tariffarioTap);
            bottomLayout.Children.Add(extraTariffarioLabel);

            var priceLabel = new Label
            {
                FontFamily = "Montserrat",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            priceLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            priceLabel.SetBinding(Label.TextProperty, "PriceIvaLabelText");
            bottomLayout.Children.Add(priceLabel);

            var avantiButton = new SfButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["buttonFull"],
                Text = Translate("ButtonAvantiText")
            };
            avantiButton.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoButtonAvantiMargin");
            avantiButton.SetBinding(SfButton.CommandProperty, "NavigateNextCommand");
            avantiButton.SetBinding(VisualElement.IsVisibleProperty, "BottomButtonVisible");
            bottomLayout.Children.Add(avantiButton);

            grid.Children.Add(bottomLayout);

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", this);
            if (StyleId == null)
            {
                StyleId = "page";
            }
            nameScope.RegisterName("listview", listview);
            if (listview.StyleId == null)
            {
                listview.StyleId = "listview";
            }

            Content = grid;
        }

        private static Span CreateTitleSpan(string fontFamily, string textKey)
        {
            return new Span
            {
                FontFamily = fontFamily,
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Span)),
                Text = Translate(textKey),
                TextColor = Color.Black
            };
        }

        private static string Translate(string key)
        {
            // Calls the XAML translate extension directly so the code-built page gets the same
            // localized text for a key.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
