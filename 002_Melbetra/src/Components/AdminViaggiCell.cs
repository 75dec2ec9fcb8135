/*
 * Builds, in code, a list cell for one trip. The outer grid takes its background colour from
 * Status through a converter. Its narrow left column holds a category label and three transfer
 * markers, and its wide right column holds a nine-row, four-column details grid of icons and
 * labels. Helper factories place each element in the grid and attach dynamic size resources and
 * bindings on the cell's binding context.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Melbetra.Components
{
    public partial class AdminViaggiCell : ViewCell
    {
        /// <summary>
        /// Row 5 shows either one wide Cliente label or a narrower Cliente beside ClienteSlave;
        /// ClienteHasMaster and its negation decide which.
        /// </summary>
        private void InitializeComponent()
        {
            var statusGrid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            statusGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Status", converter: (IValueConverter)FindStaticResource("viaggioStatusToColorConverter")));
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var categoryLabel = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(categoryLabel, 0);
            Grid.SetColumn(categoryLabel, 0);
            categoryLabel.SetBinding(Label.TextProperty, "CatMezzo");
            categoryLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font10");
            statusGrid.Children.Add(categoryLabel);

            statusGrid.Children.Add(CreateTransferMarker("sell.svg", "rcm_th_AdminCellCatMargin", "Trasferito"));
            statusGrid.Children.Add(CreateTransferMarker("sell_pending.svg", "rcm_th_AdminSideCellCatMargin", "TrasferitoPending"));
            statusGrid.Children.Add(CreateTransferMarker("buy.svg", "rcm_th_AdminSideCellCatMargin", "Ricevuto"));

            var detailsGrid = new Grid
            {
                RowSpacing = 5,
                Padding = new Thickness(15)
            };
            Grid.SetRow(detailsGrid, 0);
            Grid.SetColumn(detailsGrid, 1);
            detailsGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
            for (int row = 0; row < 9; row++)
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            detailsGrid.Children.Add(CreateDetailLabel("StatusString", 0, 1, 2));
            detailsGrid.Children.Add(CreateDetailLabel("Tipo", 0, 3));

            var warningIcon = CreateCellIcon("warning.svg", 0, 0, true);
            warningIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowWarningIcon");
            detailsGrid.Children.Add(warningIcon);

            detailsGrid.Children.Add(CreateCellIcon("calendar_icon.svg", 1, 0, true));
            detailsGrid.Children.Add(CreateCellIcon("clock_icon.svg", 1, 2, false));
            detailsGrid.Children.Add(CreateCellIcon("booking_start_address.svg", 2, 0, true));
            detailsGrid.Children.Add(CreateCellIcon("booking_arrival_address.svg", 3, 0, true));
            detailsGrid.Children.Add(CreateCellIcon("creditcardlight.svg", 4, 0, true));
            detailsGrid.Children.Add(CreateCellIcon("user_icon.svg", 5, 0, true));
            detailsGrid.Children.Add(CreateCellIcon("luggage_light_icon.svg", 6, 0, true));

            detailsGrid.Children.Add(CreateDetailLabel("FullName", 6, 1, 3));

            detailsGrid.Children.Add(CreateCellIcon("car.svg", 7, 0, true));

            var counterpartyIcon = new Image { Source = "building.png" };
            Grid.SetRow(counterpartyIcon, 8);
            Grid.SetColumn(counterpartyIcon, 0);
            counterpartyIcon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_MarketplaceCellImageIconSize");
            counterpartyIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowAcquirenteCedenteIcon");
            detailsGrid.Children.Add(counterpartyIcon);

            detailsGrid.Children.Add(CreateDetailLabel("MetodoPagamento", 4, 1, 3));

            var clientLabel = CreateDetailLabel("Cliente", 5, 1, 3);
            clientLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ClienteHasMaster", converter: (IValueConverter)FindStaticResource("negateBoolConverter")));
            detailsGrid.Children.Add(clientLabel);

            var masterClientLabel = CreateDetailLabel("Cliente", 5, 1);
            masterClientLabel.SetBinding(VisualElement.IsVisibleProperty, "ClienteHasMaster");
            detailsGrid.Children.Add(masterClientLabel);

            var slaveClientLabel = CreateDetailLabel("ClienteSlave", 5, 2, 2);
            slaveClientLabel.SetBinding(VisualElement.IsVisibleProperty, "ClienteHasMaster");
            detailsGrid.Children.Add(slaveClientLabel);

            var startAddressLabel = CreateDetailLabel("StartAddress", 2, 1, 3);
            startAddressLabel.MaxLines = 1;
            detailsGrid.Children.Add(startAddressLabel);

            var arrivalAddressLabel = CreateDetailLabel("ArrivalAddress", 3, 1, 3);
            arrivalAddressLabel.MaxLines = 1;
            detailsGrid.Children.Add(arrivalAddressLabel);

            detailsGrid.Children.Add(CreateDetailLabel("Date", 1, 1));
            detailsGrid.Children.Add(CreateDetailLabel("Hour", 1, 3));
            detailsGrid.Children.Add(CreateDetailLabel("Mezzo", 7, 1, 3));
            detailsGrid.Children.Add(CreateDetailLabel("AcquirenteCedente", 8, 1, 3));

            statusGrid.Children.Add(detailsGrid);
            View = statusGrid;
        }

        private static object FindStaticResource(string key)
        {
            // The converter keys used above must exist in the application resources before the
            // cell is built.
            return Application.Current.Resources[key];
        }

        private static SvgCachedImage CreateTransferMarker(string source, string marginKey, string visibilityPath)
        {
            // All three markers share cell 0,0 with the category label and sit at its bottom;
            // their bound flags decide which ones appear.
            var marker = CreateCellIcon(source, 0, 0, true);
            marker.SetDynamicResource(View.MarginProperty, marginKey);
            marker.VerticalOptions = LayoutOptions.End;
            marker.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return marker;
        }

        private static SvgCachedImage CreateCellIcon(string source, int row, int column, bool tinted)
        {
            var icon = new SvgCachedImage();
            // Only tinted icons bind ReplaceStringMap to IconColor, so the clock icon keeps its
            // own colours.
            if (tinted)
                icon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "IconColor");
            Grid.SetRow(icon, row);
            Grid.SetColumn(icon, column);
            icon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_MarketplaceCellImageIconSize");
            icon.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source));
            return icon;
        }

        private static Label CreateDetailLabel(string textPath, int row, int column, int columnSpan = 1)
        {
            var label = new Label
            {
                FontFamily = "Montserrat",
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            // Span 1 is the grid default, so a span is only set for wider labels.
            if (columnSpan > 1)
                Grid.SetColumnSpan(label, columnSpan);
            label.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            label.SetBinding(Label.TextProperty, textPath);
            return label;
        }
    }
}
