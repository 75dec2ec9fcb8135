/*
 * Builds the payment-method page in code: saved cards, partner banner, company methods,
 * cost-centre and job pickers and a next button, all bound by property name to the binding
 * context.
 */
using FFImageLoading.Svg.Forms;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Melbetra.Views
{
    public partial class MetodiDiPagamentoPage : ViewPage
    {
        private Expander expander;
        private ListView listmetodi;
        private SfComboBox cbCdc;
        private SfComboBox cbCommessa;

        private static string Translate(string key)
        {
            // Runs the markup extension directly, with no service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T Resource<T>(string key)
        {
            // Throws if the key is missing or holds another type.
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            Title = Translate("PagamentoTitlePage");
            BackgroundColor = Color.White;

            var container = new StackLayout { BackgroundColor = Color.White };
            container.SetDynamicResource(View.MarginProperty, "rcm_th_defaultPageMargin");
            container.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_MetodiPagamentoPageStackContainerPadding");

            var refreshSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            refreshSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "RefreshDataCommand");
            container.GestureRecognizers.Add(refreshSwipe);

            // Page title
            var titleFirstLine = new Span { FontFamily = "Montserrat", TextColor = Color.Black };
            titleFirstLine.SetDynamicResource(Span.FontSizeProperty, "rcm_Font26");
            titleFirstLine.SetBinding(Span.TextProperty, "TitleFirstLine");
            var titleSecondLine = new Span { FontFamily = "MontserratBold", TextColor = Color.Black };
            titleSecondLine.SetDynamicResource(Span.FontSizeProperty, "rcm_Font26");
            titleSecondLine.SetBinding(Span.TextProperty, "TitleSecondLine");
            var titleLabel = new Label
            {
                FormattedText = new FormattedString { Spans = { titleFirstLine, titleSecondLine } }
            };
            container.Children.Add(titleLabel);

            var myMethodsLabel = new Label
            {
                FontFamily = "MontserratBold",
                Text = Translate("PaymentTuoiMetodi"),
                TextColor = Resource<Color>("Primary"),
                Opacity = 0.6
            };
            myMethodsLabel.SetDynamicResource(View.MarginProperty, "rcm_th_defaultFirstItemMargin");
            myMethodsLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            container.Children.Add(myMethodsLabel);

            // Saved cards expander header
            var header = new Grid
            {
                HeightRequest = 45,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(45) },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = new GridLength(40) }
                }
            };

            var cardsTitle = new Label
            {
                FontFamily = "MontserratBold",
                Text = Translate("TitleExpanderCarteDiCredito"),
                TextColor = Color.Black
            };
            cardsTitle.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            header.Children.Add(cardsTitle, 0, 0);

            var cardsCount = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Montserrat",
                TextColor = Color.White
            };
            cardsCount.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            cardsCount.SetBinding(Label.TextProperty, "CreditCardsNumber");
            var cardsCountFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Resource<Color>("Primary"),
                HasShadow = false,
                CornerRadius = 15,
                WidthRequest = 30,
                HeightRequest = 30,
                Content = cardsCount
            };
            header.Children.Add(cardsCountFrame, 1, 0);

            var arrowTrigger = new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            arrowTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 0d });
            var arrow = new SvgCachedImage
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 30,
                Rotation = -90,
                Source = "angle_down.svg",
                HorizontalOptions = LayoutOptions.End
            };
            arrow.Triggers.Add(arrowTrigger);
            header.Children.Add(arrow, 2, 0);

            var headerSeparator = new BoxView
            {
                BackgroundColor = Resource<Color>("PrimaryDark"),
                HeightRequest = 2
            };
            headerSeparator.SetDynamicResource(View.MarginProperty, "rcm_th_BookingConfermaPageSeparatorMargin");
            Grid.SetRow(headerSeparator, 1);
            Grid.SetColumnSpan(headerSeparator, 3);
            header.Children.Add(headerSeparator);

            var nexiList = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() => new CardRowTemplate { parentValues = new object[] { this } }.LoadDataTemplate())
            };
            nexiList.SetBinding(ListView.ItemsSourceProperty, "PagamentiNexi");
            nexiList.ItemTapped += ListView_ItemTapped;
            nexiList.SetBinding(VisualElement.MinimumHeightRequestProperty, "NexiHeight");
            nexiList.SetBinding(VisualElement.HeightRequestProperty, "NexiHeight");

            expander = new Expander
            {
                Margin = new Thickness(0, 10, 0, 0),
                Header = header,
                Content = nexiList
            };
            expander.SetBinding(VisualElement.IsVisibleProperty, "ShowNexiPaymentsList");
            container.Children.Add(expander);

            // Partner banner
            var banner = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Black,
                HeightRequest = 400,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) }
                }
            };
            banner.SetBinding(VisualElement.IsVisibleProperty, "ShowNexiBanner");
            var bannerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            bannerTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToNexiPartnerPageCommand");
            banner.GestureRecognizers.Add(bannerTap);

            var bannerImage = new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                Source = "nexi_partner_banner.png"
            };
            Grid.SetRowSpan(bannerImage, 4);
            Grid.SetColumnSpan(bannerImage, 4);
            banner.Children.Add(bannerImage, 0, 0);

            var bannerDescription = new Label
            {
                Text = Translate("AttivaNexiPartnerDescription"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = "Montserrat"
            };
            bannerDescription.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            banner.Children.Add(bannerDescription, 2, 1);

            var bannerIcon = new Image
            {
                Source = "nexi_partner_icon.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRowSpan(bannerIcon, 2);
            banner.Children.Add(bannerIcon, 1, 1);

            var bannerLink = new Label
            {
                Text = Translate("AttivaNexiPartnerLinkText"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextDecorations = TextDecorations.Underline,
                FontFamily = "Montserrat"
            };
            bannerLink.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            banner.Children.Add(bannerLink, 2, 2);

            container.Children.Add(banner);

            // Add a new card
            var addCard = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            addCard.SetDynamicResource(View.MarginProperty, "rcm_th_defaultFirstItemMargin");
            addCard.SetBinding(VisualElement.IsVisibleProperty, "ShowNexiPaymentsList");
            var addCardTap = new TapGestureRecognizer();
            addCardTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddCard");
            addCard.GestureRecognizers.Add(addCardTap);

            var addIcon = new SvgCachedImage
            {
                Margin = new Thickness(10),
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start,
                Source = "add.svg",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            addIcon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "IconColor");
            Grid.SetRow(addIcon, 0);
            Grid.SetColumn(addIcon, 0);
            addCard.Children.Add(addIcon);

            var addLabel = new Label
            {
                FontFamily = "Montserrat",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Translate("AddNewPayment"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            addLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            Grid.SetRow(addLabel, 1);
            Grid.SetColumn(addLabel, 0);
            addCard.Children.Add(addLabel);

            container.Children.Add(addCard);

            container.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = Resource<Color>("Primary"),
                Opacity = 0.2,
                HeightRequest = 1
            });

            // Company payment methods
            var companyMethodsLabel = new Label
            {
                FontFamily = "MontserratBold",
                Text = Translate("PaymentMetodiAziendali"),
                TextColor = Resource<Color>("Primary"),
                Opacity = 0.6
            };
            companyMethodsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsUtenteAziendale");
            companyMethodsLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            container.Children.Add(companyMethodsLabel);

            var notFoundSpan = new Span
            {
                FontFamily = "Montserrat",
                Text = Translate("MetodiDiPagamentoNonTrovati")
            };
            var notFoundLabel = new Label
            {
                FontFamily = "Montserrat",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Resource<Color>("Primary"),
                FormattedText = new FormattedString { Spans = { notFoundSpan } }
            };
            notFoundLabel.SetBinding(VisualElement.IsVisibleProperty, "RequestOtherPaymentOptionsVisible");
            notFoundLabel.SetDynamicResource(View.MarginProperty, "rcm_th_defaultInputMargin");
            notFoundLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            var notFoundTap = new TapGestureRecognizer();
            notFoundTap.SetBinding(TapGestureRecognizer.CommandProperty, "CallForPaymentOptions");
            notFoundLabel.GestureRecognizers.Add(notFoundTap);
            container.Children.Add(notFoundLabel);

            var requestAccessSpan = new Span
            {
                FontFamily = "MontserratBold",
                Text = Translate("RichiediMetodiDiPagamentoAziendali"),
                TextDecorations = TextDecorations.Underline
            };
            var requestAccessLabel = new Label
            {
                FontFamily = "Montserrat",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Resource<Color>("Primary"),
                FormattedText = new FormattedString { Spans = { requestAccessSpan } }
            };
            requestAccessLabel.SetBinding(VisualElement.IsVisibleProperty, "CanRequestToAccessPaymentMethod");
            requestAccessLabel.SetDynamicResource(View.MarginProperty, "rcm_th_defaultInputMargin");
            requestAccessLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            var requestAccessTap = new TapGestureRecognizer();
            requestAccessTap.SetBinding(TapGestureRecognizer.CommandProperty, "AskForAccessPaymentMethodCommand");
            requestAccessLabel.GestureRecognizers.Add(requestAccessTap);
            container.Children.Add(requestAccessLabel);

            listmetodi = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = CreateMetodoDiPagamentoTemplate()
            };
            listmetodi.SetBinding(VisualElement.IsVisibleProperty, "ShowCompanyMethods");
            listmetodi.ItemSelected += ListView_ItemSelected;
            listmetodi.SetBinding(ListView.ItemsSourceProperty, "MetodiDiPagamento");
            container.Children.Add(listmetodi);

            // Cost centre and job code of a company payment
            var cdcLayout = new StackLayout();
            cdcLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowCDC");
            var cdcLabel = new Label
            {
                FontFamily = "Montserrat",
                TextColor = Resource<Color>("Primary")
            };
            cdcLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            cdcLabel.SetBinding(Label.TextProperty, "EtichettaCentroDiCosto");
            cdcLayout.Children.Add(cdcLabel);
            cbCdc = new SfComboBox
            {
                FontFamily = "Montserrat",
                HeightRequest = 60
            };
            cbCdc.SetDynamicResource(SfComboBox.TextColorProperty, "PrimaryDarkScuro");
            cbCdc.SetDynamicResource(SfComboBox.DropDownTextColorProperty, "PrimaryDarkScuro");
            cbCdc.SetDynamicResource(SfComboBox.TextSizeProperty, "rcm_Font14");
            cbCdc.SetBinding(SfComboBox.DataSourceProperty, "CentriDiCosto");
            cbCdc.SetBinding(SfComboBox.TextProperty, "CentroDiCosto", BindingMode.OneWay);
            cbCdc.SelectionChanged += cbCdc_SelectionChanged;
            cdcLayout.Children.Add(cbCdc);
            container.Children.Add(cdcLayout);

            var commessaLayout = new StackLayout();
            commessaLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowCommessa");
            var commessaLabel = new Label
            {
                FontFamily = "Montserrat",
                TextColor = Resource<Color>("Primary")
            };
            commessaLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            commessaLabel.SetBinding(Label.TextProperty, "EtichettaCodiceCommessa");
            commessaLayout.Children.Add(commessaLabel);
            cbCommessa = new SfComboBox
            {
                FontFamily = "Montserrat",
                HeightRequest = 60
            };
            cbCommessa.SetDynamicResource(SfComboBox.TextColorProperty, "PrimaryDarkScuro");
            cbCommessa.SetDynamicResource(SfComboBox.DropDownTextColorProperty, "PrimaryDarkScuro");
            cbCommessa.SetDynamicResource(SfComboBox.TextSizeProperty, "rcm_Font14");
            cbCommessa.SetBinding(SfComboBox.DataSourceProperty, "Commesse");
            cbCommessa.SetBinding(SfComboBox.TextProperty, "CodiceCommessa", BindingMode.OneWay);
            cbCommessa.SelectionChanged += cbCommessa_SelectionChanged;
            commessaLayout.Children.Add(cbCommessa);
            container.Children.Add(commessaLayout);

            // Next step
            var nextButton = new SfButton
            {
                Style = Resource<Style>("buttonFull"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            nextButton.SetDynamicResource(View.MarginProperty, "rcm_th_defaultButtonMargin");
            nextButton.SetBinding(SfButton.CommandProperty, "NavigateStep2Command");
            nextButton.SetBinding(VisualElement.IsEnabledProperty, "ButtonEnabled");
            nextButton.SetBinding(VisualElement.IsVisibleProperty, "CanAdvanceToNextStep");
            nextButton.SetBinding(SfButton.TextProperty, "ButtonAvantiText");
            container.Children.Add(nextButton);

            Content = container;
        }
    }
}
