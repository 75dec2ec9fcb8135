/*
 * Builds, in code, the list cell for one vehicle on the booking vehicle-selection page. The cell
 * is a three-column grid: picture, name and capacity in the summary rows, a price or a phone
 * button on the right, and a details area below that shows only when the item is selected.
 * CreateMezzoCell assembles the views, and the static helpers build the capacity icon and label
 * pairs, SVG sources, name registration and resource lookup. Per-item content comes from bindings
 * to the cell's item, while sizes, margins and colors use dynamic resource keys so they follow
 * resource changes.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Melbetra.Effects;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    public partial class BookingSelezioneMezzoPage : ViewPage
    {
        /// <summary>
        /// Every call builds a new, independent view tree, so no views are shared between cells.
        /// Tapping anywhere on the row raises ViewCell_Tapped.
        /// </summary>
        private ViewCell CreateMezzoCell()
        {
            var cell = new ViewCell();
            var gridContainer = new Grid();
            var infoSelected = new StackLayout();
            var descriptionLbl = new Label();

            // Each cell gets its own name scope, so the three registered names are unique per row
            // and can be looked up by name inside that row only.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            RegisterCellName(nameScope, "gridContainer", gridContainer);
            RegisterCellName(nameScope, "infoSelected", infoSelected);
            RegisterCellName(nameScope, "descriptionLbl", descriptionLbl);

            cell.Tapped += ViewCell_Tapped;

            // Resolved once per cell from page resources first, then application resources. If
            // neither defines the key the converter is null, and the bindings that use it pass
            // ShowPrice through unnegated.
            var negateBoolConverter = (IValueConverter)FindStaticResource("negateBoolConverter");

            // Dynamic resources re-apply when the resource value changes, unlike values read once.
            gridContainer.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoCellGridMargin");
            gridContainer.SetDynamicResource(Grid.ColumnSpacingProperty, "rcm_BookingSelezioneMezzoCellGridSpacing");

            // Star widths split whatever the last column and spacing leave in a 1:2 ratio. For
            // example, 300 units left gives 100 to the image column and 200 to the title and
            // capacity column.
            gridContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            // A new ColumnDefinition defaults to a star width, which applies until the dynamic
            // resource supplies a width.
            var lastColumn = new ColumnDefinition();
            ((IDynamicResourceHandler)lastColumn).SetDynamicResource(ColumnDefinition.WidthProperty, "rcm_BookingSelezioneMezzoGridLastColumnWidth");
            gridContainer.ColumnDefinitions.Add(lastColumn);

            // The two fixed rows give the summary a height of 80 units. The Auto row holds the
            // details and collapses when they are hidden, so only selected rows grow.
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Selection background
            var selectedBackground = new BoxView();
            // Spans both summary rows and all three columns, so the highlight covers the summary
            // but not the details row. It is added first, so every later child draws on top of it.
            Grid.SetRow(selectedBackground, 0);
            Grid.SetRowSpan(selectedBackground, 2);
            Grid.SetColumn(selectedBackground, 0);
            Grid.SetColumnSpan(selectedBackground, 3);
            selectedBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDarkLight");
            selectedBackground.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
            gridContainer.Children.Add(selectedBackground);

            // Vehicle picture
            var vehicleImage = new Image();
            // Fills column 0 across both summary rows, beside the title and capacity.
            Grid.SetRow(vehicleImage, 0);
            Grid.SetRowSpan(vehicleImage, 2);
            Grid.SetColumn(vehicleImage, 0);
            vehicleImage.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoCellImageMargin");
            vehicleImage.SetBinding(Image.SourceProperty, "Image");
            gridContainer.Children.Add(vehicleImage);

            // Vehicle name
            var titleLabel = new Label();
            // The title is pinned to the bottom of row 0 and the capacity row to the top of row 1,
            // so the two meet at the row boundary.
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.FontFamily = "MontserratBold";
            titleLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.VerticalOptions = LayoutOptions.End;
            gridContainer.Children.Add(titleLabel);

            // Capacity
            var capacityLayout = new StackLayout();
            Grid.SetRow(capacityLayout, 1);
            Grid.SetColumn(capacityLayout, 1);
            capacityLayout.Orientation = StackOrientation.Horizontal;
            capacityLayout.VerticalOptions = LayoutOptions.Start;
            // Each icon and label pair binds to the same flag, so they appear and disappear
            // together. An item whose HasBaggages is false hides both baggage.svg and the Baggages
            // count.
            capacityLayout.Children.Add(CreateCapacityIcon("HasSeats", "usr.svg"));
            capacityLayout.Children.Add(CreateCapacityLabel("HasSeats", "Seats"));
            capacityLayout.Children.Add(CreateCapacityIcon("HasBaggages", "baggage.svg"));
            capacityLayout.Children.Add(CreateCapacityLabel("HasBaggages", "Baggages"));
            capacityLayout.Children.Add(CreateCapacityIcon("HasLuggages", "luggage.svg"));
            capacityLayout.Children.Add(CreateCapacityLabel("HasLuggages", "Luggages"));
            capacityLayout.Children.Add(CreateCapacityIcon("HasChildSeats", "baby.svg"));
            capacityLayout.Children.Add(CreateCapacityLabel("HasChildSeats", "ChildSeats"));
            gridContainer.Children.Add(capacityLayout);

            // Price
            var priceLabel = new Label();
            // Price and the phone controls share column 2. ShowPrice shows the price, and the
            // negated value shows the phone parts, so normally only one of them is visible.
            Grid.SetRow(priceLabel, 0);
            Grid.SetColumn(priceLabel, 2);
            priceLabel.FontFamily = "Montserrat";
            priceLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            priceLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowPrice");
            priceLabel.SetBinding(Label.TextProperty, "Price");
            priceLabel.VerticalOptions = LayoutOptions.End;
            gridContainer.Children.Add(priceLabel);

            // Phone button background
            var phoneBackground = new BoxView();
            Grid.SetRow(phoneBackground, 0);
            Grid.SetRowSpan(phoneBackground, 2);
            Grid.SetColumn(phoneBackground, 2);
            // The same key colors both the effect's background and the BoxView's own background.
            // Width and height use one size key, which keeps the rounded background square.
            phoneBackground.SetDynamicResource(BorderRadiusEffect.BackgroundColorProperty, "PrimaryDark");
            phoneBackground.SetValue(BorderRadiusEffect.BorderColorProperty, Color.Transparent);
            phoneBackground.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
            phoneBackground.SetDynamicResource(BorderRadiusEffect.RadiusProperty, "rcm_BookingSelezioneMezzoPhoneIconBackgroundRadius");
            phoneBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
            phoneBackground.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_BookingSelezioneMezzoPhoneIconBackgroundSize");
            phoneBackground.HorizontalOptions = LayoutOptions.Center;
            phoneBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPrice", converter: negateBoolConverter));
            phoneBackground.VerticalOptions = LayoutOptions.Center;
            phoneBackground.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_BookingSelezioneMezzoPhoneIconBackgroundSize");
            gridContainer.Children.Add(phoneBackground);

            // Phone icon
            var phoneIcon = new SvgCachedImage();
            // Added after its background, so it draws above it in the same cell area.
            Grid.SetRow(phoneIcon, 0);
            Grid.SetRowSpan(phoneIcon, 2);
            Grid.SetColumn(phoneIcon, 2);
            phoneIcon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_BookingSelezioneMezzoIconSize");
            phoneIcon.HorizontalOptions = LayoutOptions.Center;
            phoneIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPrice", converter: negateBoolConverter));
            phoneIcon.SetValue(CachedImage.SourceProperty, SvgSource("phone.svg"));
            phoneIcon.VerticalOptions = LayoutOptions.Center;
            gridContainer.Children.Add(phoneIcon);

            // Phone tap area
            var phoneTapArea = new BoxView();
            // Added after the icon, so this box sits on top and receives taps over the full column
            // across both summary rows.
            Grid.SetRow(phoneTapArea, 0);
            Grid.SetRowSpan(phoneTapArea, 2);
            Grid.SetColumn(phoneTapArea, 2);
            phoneTapArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPrice", converter: negateBoolConverter));
            phoneTapArea.VerticalOptions = LayoutOptions.FillAndExpand;
            var phoneTap = new TapGestureRecognizer();
            // The source is the page, so the path reads PhoneCommand from the page's binding
            // context rather than from the row item. No command parameter is set, so the command
            // is not told which row was tapped.
            phoneTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PhoneCommand", source: this));
            phoneTapArea.GestureRecognizers.Add(phoneTap);
            gridContainer.Children.Add(phoneTapArea);

            // Details of the selected vehicle
            Grid.SetRow(infoSelected, 2);
            Grid.SetColumn(infoSelected, 0);
            Grid.SetColumnSpan(infoSelected, 3);
            infoSelected.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoAddChildSeatsContainerMargin");
            infoSelected.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var descriptionLayout = new StackLayout();
            // The border drawing comes from the effect's attached properties: a transparent fill
            // with a rounded outline 3 units wide.
            descriptionLayout.SetDynamicResource(View.MarginProperty, "rcm_th_BookingSelezioneMezzoAddChildSeatsGridMargin");
            descriptionLayout.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_BookingSelezioneMezzoAddChildSeatsGridPadding");
            descriptionLayout.SetValue(BorderRadiusEffect.BackgroundColorProperty, Color.Transparent);
            descriptionLayout.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "PrimaryDark");
            descriptionLayout.SetValue(BorderRadiusEffect.BorderWidthProperty, 3d);
            descriptionLayout.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
            descriptionLayout.SetDynamicResource(BorderRadiusEffect.RadiusProperty, "rcm_BookingSelezioneMezzoAddChildSeatsGridRadius");
            descriptionLayout.HorizontalOptions = LayoutOptions.Center;
            descriptionLayout.VerticalOptions = LayoutOptions.Center;

            descriptionLbl.FontFamily = "Montserrat";
            descriptionLbl.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            // Description text and color come from the item and a color resource, not from fixed
            // values.
            descriptionLbl.SetBinding(Label.TextProperty, "Description");
            descriptionLbl.SetDynamicResource(Label.TextColorProperty, "SelezioneMezzoColor");
            descriptionLayout.Children.Add(descriptionLbl);
            infoSelected.Children.Add(descriptionLayout);

            // Child seat add / remove
            var childSeatLayout = new StackLayout();
            childSeatLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            childSeatLayout.Orientation = StackOrientation.Horizontal;
            childSeatLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            // The child-seat controls appear only for items that show a price, the same condition
            // that hides the phone button.
            childSeatLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowPrice");

            var addChildSeatLabel = new Label();
            addChildSeatLabel.FontFamily = "Montserrat";
            addChildSeatLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            addChildSeatLabel.HorizontalOptions = LayoutOptions.Start;
            addChildSeatLabel.Text = Translate("AddChildSeatLabelText");
            addChildSeatLabel.TextColor = Color.Black;
            addChildSeatLabel.VerticalOptions = LayoutOptions.Center;
            // The add and remove labels bind to opposite HasChildSeats values. The add text shows
            // when the item has no child seats and the remove text when it has them.
            addChildSeatLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasChildSeats", converter: negateBoolConverter));
            childSeatLayout.Children.Add(addChildSeatLabel);

            var removeChildSeatLabel = new Label();
            removeChildSeatLabel.FontFamily = "Montserrat";
            removeChildSeatLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
            removeChildSeatLabel.HorizontalOptions = LayoutOptions.Start;
            removeChildSeatLabel.Text = Translate("RemoveChildSeatLabelText");
            removeChildSeatLabel.TextColor = Color.Black;
            removeChildSeatLabel.VerticalOptions = LayoutOptions.Center;
            removeChildSeatLabel.SetBinding(VisualElement.IsVisibleProperty, "HasChildSeats");
            childSeatLayout.Children.Add(removeChildSeatLabel);

            var addRemoveIcon = new SvgCachedImage();
            // The icon's source, its color replacement map and the tap command all bind to the row
            // item. Unlike the phone tap, the command runs on the item itself.
            addRemoveIcon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "IconColor");
            addRemoveIcon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_BookingSelezioneMezzoAddChildSeatsIconSize");
            addRemoveIcon.HorizontalOptions = LayoutOptions.EndAndExpand;
            addRemoveIcon.SetBinding(CachedImage.SourceProperty, "AddRemove");
            addRemoveIcon.VerticalOptions = LayoutOptions.Center;
            addRemoveIcon.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_BookingSelezioneMezzoAddChildSeatsIconSize");
            var addChildSeatTap = new TapGestureRecognizer();
            addChildSeatTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddChildSeatCommand");
            addRemoveIcon.GestureRecognizers.Add(addChildSeatTap);
            childSeatLayout.Children.Add(addRemoveIcon);

            infoSelected.Children.Add(childSeatLayout);
            gridContainer.Children.Add(infoSelected);

            cell.View = gridContainer;
            return cell;
        }

        /// <summary>
        /// Returns an SVG icon whose visibility follows the flag at visibilityPath. The file is
        /// fixed at build time, and its height comes from the shared icon-size resource.
        /// </summary>
        private static SvgCachedImage CreateCapacityIcon(string visibilityPath, string file)
        {
            var icon = new SvgCachedImage();
            icon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_BookingSelezioneMezzoIconSize");
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            icon.SetValue(CachedImage.SourceProperty, SvgSource(file));
            return icon;
        }

        /// <summary>
        /// Returns the label paired with a capacity icon. It shares the icon's visibility flag and
        /// takes its text from textPath on the item.
        /// </summary>
        private static Label CreateCapacityLabel(string visibilityPath, string textPath)
        {
            var label = new Label();
            label.FontFamily = "Montserrat";
            label.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            label.SetBinding(Label.TextProperty, textPath);
            label.SetDynamicResource(Label.TextColorProperty, "SelezioneMezzoColor");
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        /// <summary>
        /// Converts a file name string into an FFImageLoading image source. The result is typed as
        /// object because callers pass it straight to SetValue.
        /// </summary>
        private static object SvgSource(string file)
        {
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(file);
        }

        /// <summary>
        /// Registers the element in the cell's scope and uses the name as its StyleId only when
        /// none is set, so an existing StyleId is kept.
        /// </summary>
        private static void RegisterCellName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's, and the first match wins.
        /// It returns null when neither dictionary has the key or when both are unavailable.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }

}
