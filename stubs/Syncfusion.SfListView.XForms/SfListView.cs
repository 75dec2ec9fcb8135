// Stand-in for Syncfusion's SfListView and its enums (assembly Syncfusion.SfListView.XForms), written from this app's callers.
// A list view that keeps its items, templates and display options in bindable properties, hands its ItemsSource to
// its DataSource (which groups the items), raises ItemTapped with the tapped item, and collapses its groups on
// CollapseAll().
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;
using SfDataSource = Syncfusion.DataSource.DataSource;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Only DynamicHeight is defined here, whereas Syncfusion's AutoFitMode also has None and
    /// Height.
    /// </summary>
    public enum AutoFitMode
    {
        DynamicHeight
    }

    /// <summary>
    /// Only None and Multiple are defined here, whereas Syncfusion's SelectionMode also has Single
    /// and SingleDeselect.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Multiple
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).DataSource?.SetSource((IEnumerable)n));

        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(SfDataSource), typeof(SfListView), null,
            propertyChanged: OnDataSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(
            nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null);

        /// <summary>
        /// The default here is None, whereas Syncfusion's SfListView defaults to Single.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.None);

        /// <summary>
        /// The default here is DynamicHeight, whereas Syncfusion's SfListView defaults to None.
        /// </summary>
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(
            nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.DynamicHeight);

        public static readonly BindableProperty AllowGroupExpandCollapseProperty = BindableProperty.Create(
            nameof(AllowGroupExpandCollapse), typeof(bool), typeof(SfListView), false);

        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(
            nameof(ItemSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(
            nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));

        public static readonly BindableProperty GroupHeaderSizeProperty = BindableProperty.Create(
            nameof(GroupHeaderSize), typeof(double), typeof(SfListView), 40d);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public SfDataSource DataSource
        {
            get => (SfDataSource)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public AutoFitMode AutoFitMode
        {
            get => (AutoFitMode)GetValue(AutoFitModeProperty);
            set => SetValue(AutoFitModeProperty, value);
        }

        public bool AllowGroupExpandCollapse
        {
            get => (bool)GetValue(AllowGroupExpandCollapseProperty);
            set => SetValue(AllowGroupExpandCollapseProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public Thickness ItemSpacing
        {
            get => (Thickness)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        public double GroupHeaderSize
        {
            get => (double)GetValue(GroupHeaderSizeProperty);
            set => SetValue(GroupHeaderSizeProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>Collapses every group of the DataSource.</summary>
        public void CollapseAll()
        {
            DataSource?.CollapseAll();
        }

        /// <summary>The user taps a row: raises ItemTapped with that item, which must be one of ItemsSource.</summary>
        public void RaiseItemTapped(object itemData)
        {
            if (ItemsSource == null || !ItemsSource.Cast<object>().Contains(itemData))
                throw new ArgumentException("The tapped item is not in the list's ItemsSource.", nameof(itemData));
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
        }

        private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            ((SfDataSource)oldValue)?.SetSource(null);
            ((SfDataSource)newValue)?.SetSource(list.ItemsSource);
        }
    }
}
