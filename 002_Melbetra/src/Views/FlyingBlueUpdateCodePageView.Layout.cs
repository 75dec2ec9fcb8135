/*
 * Builds this page's view tree in code as a five-row grid inside a scroll view. Row 3 holds two
 * stacked sections: a read-only PIN view shown while EditMode is false, and an editable PIN view
 * with a confirm button shown while it is true. Both PIN views bind to FlyingBlueCode. An expander
 * of point logs is enabled by HasPoints. Taps and the button reach view-model commands through
 * binding paths.
 */
using FFImageLoading.Svg.Forms;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFPINView;
using XFPINView.Helpers;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace Melbetra.Views
{
    public partial class FlyingBlueUpdateCodePageView : ViewPage
    {
        /// <summary>
        /// The read and edit sections sit in the same row but never show together, because their
        /// visibility binds to EditMode and to its negation.
        /// </summary>
        private void InitializeComponent()
        {
            var grid = new Grid
            {
                RowSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var background = new Image
            {
                HeightRequest = 180,
                Source = "fb_background.png",
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(background, 1);
            Grid.SetRowSpan(background, 2);
            grid.Children.Add(background);

            var logo = new Image
            {
                Source = "fb_logo.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(logo, 0);
            Grid.SetRowSpan(logo, 2);
            grid.Children.Add(logo);

            // Header with the big title, the subtitle and the "find out more" link
            var header = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(header, 2);
            header.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdatePageContentMargin");

            var firstLine = new Span { FontFamily = "Montserrat", TextColor = Color.White };
            firstLine.SetDynamicResource(Span.FontSizeProperty, "rcm_Font26");
            firstLine.SetBinding(Span.TextProperty, "BigTextFirstLine");
            var secondLine = new Span { FontFamily = "MontserratBold", TextColor = Color.White };
            secondLine.SetDynamicResource(Span.FontSizeProperty, "rcm_Font26");
            secondLine.SetBinding(Span.TextProperty, "BigTextSecondLine");
            var bigText = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        firstLine,
                        new Span { Text = Environment.NewLine },
                        secondLine
                    }
                }
            };
            header.Children.Add(bigText);

            var smallText = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "MontserratBold"
            };
            smallText.SetBinding(Label.TextProperty, "FlyingBlueUpdateCodePageSmallText");
            smallText.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            smallText.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdateCodeBigTextSecondLineMargin");
            header.Children.Add(smallText);

            var askMoreLink = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate("FlyingBlueScopriDiPiù"),
                TextColor = Color.White,
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            askMoreLink.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            askMoreLink.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueInsertCodeButtonLinkMargin");
            askMoreLink.GestureRecognizers.Add(CreateTap("AskMoreLinkCommand"));
            header.Children.Add(askMoreLink);
            grid.Children.Add(header);

            // Read-only code, shown while not editing
            var readSection = new StackLayout();
            Grid.SetRow(readSection, 3);
            readSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditMode", converter: (IValueConverter)Application.Current.Resources["negateBoolConverter"]));
            readSection.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdatePageSubContentMargin");

            readSection.Children.Add(CreateCodeTitle());

            var readCode = new PINView
            {
                BoxBackgroundColor = Color.White,
                BoxBorderColor = Color.Transparent,
                BoxFocusColor = Color.Transparent,
                BoxShape = BoxShapeType.Squere,
                BoxSize = 50,
                IsPassword = false,
                PINLength = 10,
                Color = Color.FromHex("#3A3B89"),
                AutoDismissKeyboard = true,
                IsEnabled = false
            };
            readCode.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdateCodePageViewMargin");
            readCode.SetBinding(PINView.PINValueProperty, "FlyingBlueCode");
            readSection.Children.Add(readCode);

            readSection.Children.Add(CreateEditLink("FlyingBlueModificaCodice"));
            grid.Children.Add(readSection);

            // Editable code with confirm button
            var editSection = new StackLayout();
            Grid.SetRow(editSection, 3);
            editSection.SetBinding(VisualElement.IsVisibleProperty, "EditMode");
            editSection.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdatePageSubContentMargin");

            editSection.Children.Add(CreateCodeTitle());

            var editCode = new PINView
            {
                BoxBackgroundColor = Color.White,
                BoxBorderColor = Color.FromHex("#D8D8E7"),
                BoxFocusColor = Color.FromHex("#3A3B89"),
                BoxShape = BoxShapeType.Squere,
                BoxSize = 50,
                IsPassword = false,
                PINLength = 10,
                Color = Color.FromHex("#3A3B89"),
                AutoDismissKeyboard = true
            };
            editCode.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdateCodePageViewMargin");
            editCode.SetBinding(PINView.PINValueProperty, "FlyingBlueCode");
            editSection.Children.Add(editCode);

            editSection.Children.Add(CreateEditLink("ChooseCameraOrLibraryCancel"));

            var confirmButton = new SfButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["buttonFull"],
                Text = Translate("ViaggioStatusButtonConferma")
            };
            confirmButton.SetBinding(SfButton.CommandProperty, "UpdateFlyingBlueCodeCommand");
            confirmButton.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoButtonAvantiMargin");
            editSection.Children.Add(confirmButton);
            grid.Children.Add(editSection);

            // Expandable points history
            var expander = new Expander { BackgroundColor = Color.FromHex("#4D3A3B89") };
            Grid.SetRow(expander, 4);
            expander.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_FlyingBlueUpdatePageExpanderPadding");
            expander.SetBinding(VisualElement.IsEnabledProperty, "HasPoints");

            var expanderHeader = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var historyTitle = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate("FlyingBlueStoricoPuntiTitle"),
                TextColor = (Color)Application.Current.Resources["Primary"],
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            historyTitle.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            expanderHeader.Children.Add(historyTitle);

            var arrow = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                Rotation = 0,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("angle_down.svg"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            arrow.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_CloseViewIconSize");
            arrow.SetBinding(VisualElement.IsVisibleProperty, "HasPoints");
            arrow.Triggers.Add(new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True",
                Setters =
                {
                    new Setter { Property = VisualElement.RotationProperty, Value = -180d }
                }
            });
            expanderHeader.Children.Add(arrow);

            var separator = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryDark"],
                HeightRequest = 2
            };
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(View.MarginProperty, "rcm_th_FlyingBlueUpdateCodePageSeparatorMargin");
            expanderHeader.Children.Add(separator);
            expander.Header = expanderHeader;

            var pointLogs = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(LoadUpdateCodeItemTemplate)
            };
            pointLogs.SetBinding(ListView.ItemsSourceProperty, "PointLogs");
            pointLogs.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_FlyingBlueUpdatePageListPointsHeight");
            expander.Content = pointLogs;
            grid.Children.Add(expander);

            Content = new ScrollView { Content = grid };
        }

        private static Label CreateCodeTitle()
        {
            var title = new Label
            {
                Text = Translate("FlyingBlueUpdateCodePageCodeTitle"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = "MontserratLight"
            };
            title.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            return title;
        }

        private static Label CreateEditLink(string textKey)
        {
            var link = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate(textKey),
                TextColor = (Color)Application.Current.Resources["Primary"],
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            link.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            // The edit link and the cancel link both use this helper, so both bind to
            // EditCodeCommand, and the view model alone decides which way the mode flips.
            link.GestureRecognizers.Add(CreateTap("EditCodeCommand"));
            return link;
        }

        private static TapGestureRecognizer CreateTap(string commandPath)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command path resolves against the binding context that the recognizer inherits
            // from its label.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
