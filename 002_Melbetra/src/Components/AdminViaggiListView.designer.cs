using FFImageLoading.Svg.Forms;
using Melbetra.Comparers;
using Melbetra.Effects;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using SfDataSource = Syncfusion.DataSource.DataSource;

namespace Melbetra.Components
{
    public partial class AdminViaggiListView : ContentView
    {
        private Grid tabDaAccettare;
        private SfPullToRefresh pullToRefresh;
        private SfListView adminList;
        private SfListView adminListDaAccettare;

        private void InitializeComponent()
        {
            var mainGrid = new Grid();
            var headerStack = new StackLayout();
            var firstButtonGrid = new Grid();
            var firstButtonLabel = new Label();
            var nuovoViaggioLabel = new Label();
            var nuovoViaggioIcon = new SvgCachedImage();
            var tuttiViaggiTab = new Grid();
            var tuttiViaggiLabel = new Label();
            var daAccettareTab = new Grid();
            var daAccettareLabel = new Label();

            tabDaAccettare = new Grid();
            pullToRefresh = new SfPullToRefresh();
            adminList = new SfListView();
            adminListDaAccettare = new SfListView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("tabDaAccettare", tabDaAccettare);
            if (tabDaAccettare.StyleId == null)
                tabDaAccettare.StyleId = "tabDaAccettare";
            nameScope.RegisterName("pullToRefresh", pullToRefresh);
            if (pullToRefresh.StyleId == null)
                pullToRefresh.StyleId = "pullToRefresh";
            nameScope.RegisterName("adminList", adminList);
            if (adminList.StyleId == null)
                adminList.StyleId = "adminList";
            nameScope.RegisterName("adminListDaAccettare", adminListDaAccettare);
            if (adminListDaAccettare.StyleId == null)
                adminListDaAccettare.StyleId = "adminListDaAccettare";

            mainGrid.Margin = new Thickness(0, 10, 0, 0);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header row
            Grid.SetRow(headerStack, 0);
            headerStack.Margin = new Thickness(0, 0, 0, 20);
            headerStack.HeightRequest = 40;
            headerStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerStack.Orientation = StackOrientation.Horizontal;

            firstButtonGrid.Padding = new Thickness(6, 0);
            firstButtonGrid.HorizontalOptions = LayoutOptions.StartAndExpand;
            firstButtonGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowFirstButton");
            firstButtonGrid.SetValue(BorderRadiusEffect.BackgroundColorProperty, Color.Transparent);
            firstButtonGrid.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "Primary");
            firstButtonGrid.SetValue(BorderRadiusEffect.BorderWidthProperty, 2.0);
            firstButtonGrid.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
            firstButtonGrid.SetValue(BorderRadiusEffect.RadiusProperty, 8.0);
            firstButtonGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            firstButtonGrid.SetDynamicResource(View.MarginProperty, "rcm_th_AdminListViaggiHeaderIconMargin");

            Grid.SetRow(firstButtonLabel, 0);
            Grid.SetColumn(firstButtonLabel, 0);
            firstButtonLabel.FontFamily = "Montserrat";
            firstButtonLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            firstButtonLabel.SetBinding(Label.TextProperty, "FirstButtonText");
            firstButtonLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            firstButtonLabel.VerticalOptions = LayoutOptions.Center;
            var firstButtonTap = new TapGestureRecognizer();
            firstButtonTap.SetBinding(TapGestureRecognizer.CommandProperty, "FirstButtonCommand");
            firstButtonLabel.GestureRecognizers.Add(firstButtonTap);
            firstButtonGrid.Children.Add(firstButtonLabel);
            headerStack.Children.Add(firstButtonGrid);

            Grid.SetRow(nuovoViaggioLabel, 0);
            Grid.SetColumn(nuovoViaggioLabel, 0);
            nuovoViaggioLabel.FontFamily = "Montserrat";
            nuovoViaggioLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            nuovoViaggioLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "CreaNuovoLabelText" }).ProvideValue(null);
            nuovoViaggioLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            nuovoViaggioLabel.VerticalOptions = LayoutOptions.Center;
            nuovoViaggioLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            nuovoViaggioLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowAddNuovoViaggio");
            var nuovoViaggioLabelTap = new TapGestureRecognizer();
            nuovoViaggioLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, "NuovoViaggioCommand");
            nuovoViaggioLabel.GestureRecognizers.Add(nuovoViaggioLabelTap);
            headerStack.Children.Add(nuovoViaggioLabel);

            nuovoViaggioIcon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "IconColor");
            nuovoViaggioIcon.SetDynamicResource(View.MarginProperty, "rcm_th_AdminListViaggiHeaderIconMargin");
            nuovoViaggioIcon.BackgroundColor = Color.Transparent;
            nuovoViaggioIcon.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("pluscirclesolid.svg"));
            nuovoViaggioIcon.VerticalOptions = LayoutOptions.Center;
            nuovoViaggioIcon.HorizontalOptions = LayoutOptions.End;
            nuovoViaggioIcon.HeightRequest = 24;
            nuovoViaggioIcon.WidthRequest = 24;
            nuovoViaggioIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowAddNuovoViaggio");
            var nuovoViaggioIconTap = new TapGestureRecognizer();
            nuovoViaggioIconTap.SetBinding(TapGestureRecognizer.CommandProperty, "NuovoViaggioCommand");
            nuovoViaggioIcon.GestureRecognizers.Add(nuovoViaggioIconTap);
            headerStack.Children.Add(nuovoViaggioIcon);

            mainGrid.Children.Add(headerStack);

            // Tabs row
            Grid.SetRow(tabDaAccettare, 1);
            tabDaAccettare.HorizontalOptions = LayoutOptions.FillAndExpand;
            tabDaAccettare.Padding = new Thickness(30, 0);
            tabDaAccettare.IsVisible = false;
            tabDaAccettare.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.475, GridUnitType.Star) });
            tabDaAccettare.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            tabDaAccettare.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.475, GridUnitType.Star) });

            Grid.SetRow(tuttiViaggiTab, 0);
            Grid.SetColumn(tuttiViaggiTab, 0);
            Grid.SetColumnSpan(tuttiViaggiTab, 2);
            tuttiViaggiTab.SetValue(BorderRadiusEffect.BackgroundColorProperty, Color.Transparent);
            tuttiViaggiTab.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "Primary");
            tuttiViaggiTab.SetValue(BorderRadiusEffect.BorderWidthProperty, 2.0);
            tuttiViaggiTab.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
            tuttiViaggiTab.SetValue(BorderRadiusEffect.RadiusProperty, 10.0);
            tuttiViaggiTab.Padding = new Thickness(6, 0);
            tuttiViaggiTab.VerticalOptions = LayoutOptions.CenterAndExpand;
            tuttiViaggiTab.HeightRequest = 40;
            var tuttiViaggiTabTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("ViaggiDaAccettareSelected"),
                Value = "False"
            };
            tuttiViaggiTabTrigger.Setters.Add(new Setter
            {
                Property = BorderRadiusEffect.BackgroundColorProperty,
                Value = new DynamicResource("Primary")
            });
            tuttiViaggiTab.Triggers.Add(tuttiViaggiTabTrigger);
            var tuttiViaggiTabTap = new TapGestureRecognizer();
            tuttiViaggiTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViaggiTabCommand");
            tuttiViaggiTab.GestureRecognizers.Add(tuttiViaggiTabTap);

            tuttiViaggiLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "TuttiViaggiLabelText" }).ProvideValue(null);
            tuttiViaggiLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            tuttiViaggiLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            tuttiViaggiLabel.FontFamily = "Montserrat";
            tuttiViaggiLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            tuttiViaggiLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            var tuttiViaggiLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ViaggiDaAccettareSelected"),
                Value = "False"
            };
            tuttiViaggiLabelTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.White
            });
            tuttiViaggiLabel.Triggers.Add(tuttiViaggiLabelTrigger);
            tuttiViaggiTab.Children.Add(tuttiViaggiLabel);
            tabDaAccettare.Children.Add(tuttiViaggiTab);

            Grid.SetRow(daAccettareTab, 0);
            Grid.SetColumn(daAccettareTab, 1);
            Grid.SetColumnSpan(daAccettareTab, 2);
            daAccettareTab.SetDynamicResource(BorderRadiusEffect.BackgroundColorProperty, "Primary");
            daAccettareTab.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "Primary");
            daAccettareTab.SetValue(BorderRadiusEffect.BorderWidthProperty, 2.0);
            daAccettareTab.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
            daAccettareTab.SetValue(BorderRadiusEffect.RadiusProperty, 10.0);
            daAccettareTab.Padding = new Thickness(6, 0);
            daAccettareTab.VerticalOptions = LayoutOptions.CenterAndExpand;
            daAccettareTab.HeightRequest = 40;
            var daAccettareTabTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("ViaggiDaAccettareSelected"),
                Value = "False"
            };
            daAccettareTabTrigger.Setters.Add(new Setter
            {
                Property = BorderRadiusEffect.BackgroundColorProperty,
                Value = Color.Transparent
            });
            daAccettareTab.Triggers.Add(daAccettareTabTrigger);
            var daAccettareTabTap = new TapGestureRecognizer();
            daAccettareTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViaggiTabCommand");
            daAccettareTab.GestureRecognizers.Add(daAccettareTabTap);

            daAccettareLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "ViaggiDaAccettareLabelText" }).ProvideValue(null);
            daAccettareLabel.TextColor = Color.White;
            daAccettareLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            daAccettareLabel.FontFamily = "Montserrat";
            daAccettareLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            daAccettareLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            var daAccettareLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ViaggiDaAccettareSelected"),
                Value = "False"
            };
            daAccettareLabelTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new DynamicResource("Primary")
            });
            daAccettareLabel.Triggers.Add(daAccettareLabelTrigger);
            daAccettareTab.Children.Add(daAccettareLabel);
            tabDaAccettare.Children.Add(daAccettareTab);

            mainGrid.Children.Add(tabDaAccettare);

            // All trips list
            Grid.SetRow(pullToRefresh, 2);
            pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, "RefreshViaggiCommand");
            pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsViaggiRefreshing");
            pullToRefresh.RefreshContentHeight = 0;
            pullToRefresh.RefreshContentWidth = 0;
            pullToRefresh.TransitionMode = Syncfusion.SfPullToRefresh.XForms.TransitionType.Push;
            pullToRefresh.VerticalOptions = LayoutOptions.FillAndExpand;
            var negateBoolConverter = (IValueConverter)Application.Current.Resources["negateBoolConverter"];
            pullToRefresh.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViaggiDaAccettareSelected", converter: negateBoolConverter));

            adminList.SetBinding(SfListView.ItemsSourceProperty, "Viaggi");
            adminList.AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight;
            adminList.AllowGroupExpandCollapse = true;
            adminList.VerticalOptions = LayoutOptions.FillAndExpand;
            adminList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            adminList.ItemTapped += adminList_ItemTapped;

            var adminListDataSource = new SfDataSource();
            adminListDataSource.GroupDescriptors.Add(new GroupDescriptor
            {
                PropertyName = "DateGroupKey",
                Comparer = new ViaggiGroupComparer()
            });
            adminList.SetValue(SfListView.DataSourceProperty, adminListDataSource);

            adminList.ItemTemplate = CreateItemTemplate();
            adminList.GroupHeaderTemplate = CreateGroupHeaderTemplate();

            pullToRefresh.PullableContent = adminList;
            mainGrid.Children.Add(pullToRefresh);

            // Trips awaiting acceptance
            adminListDaAccettare.SetBinding(SfListView.ItemsSourceProperty, "ViaggiDaAccettare");
            adminListDaAccettare.AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight;
            Grid.SetRow(adminListDaAccettare, 2);
            adminListDaAccettare.SetBinding(VisualElement.IsVisibleProperty, "ViaggiDaAccettareSelected");
            adminListDaAccettare.AllowGroupExpandCollapse = true;
            adminListDaAccettare.VerticalOptions = LayoutOptions.FillAndExpand;
            adminListDaAccettare.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            adminListDaAccettare.ItemTapped += adminListDaAccettare_ItemTapped;

            var adminListDaAccettareDataSource = new SfDataSource();
            adminListDaAccettareDataSource.GroupDescriptors.Add(new GroupDescriptor
            {
                PropertyName = "DateGroupKey",
                Comparer = new ViaggiGroupComparer()
            });
            adminListDaAccettare.SetValue(SfListView.DataSourceProperty, adminListDaAccettareDataSource);

            // The item template of this list is set by the constructor, after this method.
            adminListDaAccettare.GroupHeaderTemplate = CreateGroupHeaderTemplate();

            mainGrid.Children.Add(adminListDaAccettare);

            Content = mainGrid;
        }
    }
}
