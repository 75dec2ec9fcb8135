/*
 * A reusable admin view that shows trip models in two Syncfusion lists: one for all items and one
 * for items awaiting acceptance. The host page drives it entirely through bindable properties and
 * commands. Tapping an item in either list sends that item's Id to TapItemCommand. When a list
 * goes from null or empty to non-empty, its list view collapses all groups. Assigning Viaggi also
 * stops the pull-to-refresh animation.
 */
using FFImageLoading.Svg.Forms;
using Melbetra.Models;
using System.Collections.Generic;
using System.Windows.Input;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminViaggiListView : ContentView
    {
        /// <summary>
        /// Defaults to null. Both tap handlers then do nothing, because the null-conditional call
        /// yields null rather than true.
        /// </summary>
        public static readonly BindableProperty TapItemCommandProperty =
            BindableProperty.Create(nameof(TapItemCommand), typeof(ICommand), typeof(AdminViaggiListView), null);

        public ICommand TapItemCommand
        {
            get => (ICommand)GetValue(TapItemCommandProperty);
            set => SetValue(TapItemCommandProperty, value);
        }

        public static readonly BindableProperty IsViaggiRefreshingProperty =
            BindableProperty.Create(nameof(IsViaggiRefreshing), typeof(bool), typeof(AdminViaggiListView), false);

        public bool IsViaggiRefreshing
        {
            get => (bool)GetValue(IsViaggiRefreshingProperty);
            set => SetValue(IsViaggiRefreshingProperty, value);
        }

        /// <summary>
        /// This flag and ShowAddNuovoViaggio both default to true, so those parts of the UI stay
        /// visible unless the host sets them to false.
        /// </summary>
        public static readonly BindableProperty ShowFirstButtonProperty =
            BindableProperty.Create(nameof(ShowFirstButton), typeof(bool), typeof(AdminViaggiListView), true);

        public bool ShowFirstButton
        {
            get => (bool)GetValue(ShowFirstButtonProperty);
            set => SetValue(ShowFirstButtonProperty, value);
        }
        
        public static readonly BindableProperty ShowAddNuovoViaggioProperty =
            BindableProperty.Create(nameof(ShowAddNuovoViaggio), typeof(bool), typeof(AdminViaggiListView), true);

        public bool ShowAddNuovoViaggio
        {
            get => (bool)GetValue(ShowAddNuovoViaggioProperty);
            set => SetValue(ShowAddNuovoViaggioProperty, value);
        }
        
        public static readonly BindableProperty RefreshViaggiCommandProperty =
            BindableProperty.Create(nameof(RefreshViaggiCommand), typeof(ICommand), typeof(AdminViaggiListView), null);

        public ICommand RefreshViaggiCommand
        {
            get => (ICommand)GetValue(RefreshViaggiCommandProperty);
            set => SetValue(RefreshViaggiCommandProperty, value);
        }
        
        public static readonly BindableProperty FirstButtonCommandProperty =
            BindableProperty.Create(nameof(FirstButtonCommand), typeof(ICommand), typeof(AdminViaggiListView), null);

        public ICommand FirstButtonCommand
        {
            get => (ICommand)GetValue(FirstButtonCommandProperty);
            set => SetValue(FirstButtonCommandProperty, value);
        }
        
        public static readonly BindableProperty FirstButtonTextProperty =
            BindableProperty.Create(nameof(FirstButtonText), typeof(string), typeof(AdminViaggiListView), null);

        public string FirstButtonText
        {
            get => (string)GetValue(FirstButtonTextProperty);
            set => SetValue(FirstButtonTextProperty, value);
        }

        public static readonly BindableProperty NuovoViaggioCommandProperty =
            BindableProperty.Create(nameof(NuovoViaggioCommand), typeof(ICommand), typeof(AdminViaggiListView), null);

        public ICommand NuovoViaggioCommand
        {
            get => (ICommand)GetValue(NuovoViaggioCommandProperty);
            set => SetValue(NuovoViaggioCommandProperty, value);
        }
        
        /// <summary>
        /// The change callback runs only when a different list instance is assigned. Adding items
        /// to the list already assigned does not trigger it.
        /// </summary>
        public static readonly BindableProperty ViaggiProperty =
            BindableProperty.Create(nameof(Viaggi), typeof(IList<AdminViaggioModel>), typeof(AdminViaggiListView), null,
                propertyChanged: viaggiChanged);

        public IList<AdminViaggioModel> Viaggi
        {
            get => (IList<AdminViaggioModel>)GetValue(ViaggiProperty);
            set => SetValue(ViaggiProperty, value);
        }

        /// <summary>
        /// Examples: going from null to three items calls CollapseAll; going from two items to five
        /// keeps the current expansion state. Assigning null or an empty list skips the collapse.
        /// </summary>
        private static void viaggiChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not AdminViaggiListView view) return;

            var oldValues = (IList<AdminViaggioModel>)oldValue;
            var newValues = (IList<AdminViaggioModel>)newValue;

            // The cast above succeeds on null, so both null and an empty list count as an empty
            // source here.
            if ((oldValues == null || oldValues.Count == 0) && (newValues != null && newValues.Count > 0))
            {
                view.adminList.CollapseAll();
            }

            // This runs on every assignment, including null or an empty list, so the refresh
            // spinner stops as soon as the host delivers any new list.
            view.pullToRefresh.EndRefreshing();
        }

        public static readonly BindableProperty ViaggiDaAccettareProperty =
            BindableProperty.Create(nameof(ViaggiDaAccettare), typeof(IList<AdminViaggioModel>), typeof(AdminViaggiListView), null,
                propertyChanged: viaggiDaAccettareChanged);

        public IList<AdminViaggioModel> ViaggiDaAccettare
        {
            get => (IList<AdminViaggioModel>)GetValue(ViaggiDaAccettareProperty);
            set => SetValue(ViaggiDaAccettareProperty, value);
        }

        /// <summary>
        /// Unlike viaggiChanged, this callback never touches pullToRefresh. Refreshing ends only
        /// through a new Viaggi assignment.
        /// </summary>
        private static void viaggiDaAccettareChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not AdminViaggiListView view) return;

            var values = (IList<AdminViaggioModel>)newValue;

            // The tab shows only while there is at least one item awaiting acceptance. It hides
            // again when the list becomes null or empty.
            view.tabDaAccettare.IsVisible = values != null && values.Count > 0;

            var oldValues = (IList<AdminViaggioModel>)oldValue;
            if ((oldValues == null || oldValues.Count == 0) && (values != null && values.Count > 0))
            {
                view.adminListDaAccettare.CollapseAll();
            }
        }

        public static readonly BindableProperty ViaggiDaAccettareSelectedProperty =
            BindableProperty.Create(nameof(ViaggiDaAccettareSelected), typeof(bool), typeof(AdminViaggiListView), false);

        public bool ViaggiDaAccettareSelected
        {
            get => (bool)GetValue(ViaggiDaAccettareSelectedProperty);
            set => SetValue(ViaggiDaAccettareSelectedProperty, value);
        }

        
        public static readonly BindableProperty ViaggiTabCommandProperty =
            BindableProperty.Create(nameof(ViaggiTabCommand), typeof(ICommand), typeof(AdminViaggiListView), null);

        public ICommand ViaggiTabCommand
        {
            get => (ICommand)GetValue(ViaggiTabCommandProperty);
            set => SetValue(ViaggiTabCommandProperty, value);
        }
        
        /// <summary>
        /// A plain property without change notification, keyed by "color_fill" and holding the
        /// app's icon colour as a hex string. It must be filled before InitializeComponent so that
        /// bindings created there read it.
        /// </summary>
        public Dictionary<string, string> IconColor { get; set; }

        public AdminViaggiListView()
        {
            IconColor = new Dictionary<string, string>
            {
                {"color_fill", ((App)Application.Current).GetColorIcon().ToHex()},
            };
            
            // InitializeComponent must come after IconColor is set, for the reason given above.
            InitializeComponent();

            // The template for the awaiting-acceptance list is built in code. Each cell gets its
            // own NameScope, so named elements inside one cell resolve within that cell rather
            // than in the view's scope.
            DataTemplate dataListDaAccettareTemplate = new DataTemplate(() =>
            {
                AdminViaggiCell viaggiCell = new AdminViaggiCell();
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viaggiCell, nameScope);
                return viaggiCell;
            });

            this.adminListDaAccettare.ItemTemplate = dataListDaAccettareTemplate;
        }

        /// <summary>
        /// Every child gets this view as its BindingContext. Inner bindings therefore target this
        /// view's properties, not the page's context, which reaches the view only through these
        /// bindable properties.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            child.BindingContext = this;
        }

        /// <summary>
        /// Clearing the context detaches a removed child from this view's properties.
        /// </summary>
        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }

        /// <summary>
        /// Passes only the model's Id, not the model itself, and checks CanExecute before Execute.
        /// Taps on anything that is not an AdminViaggioModel are ignored.
        /// </summary>
        private void adminList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData is AdminViaggioModel item)
            {
                if (TapItemCommand?.CanExecute(item.Id) == true)
                {
                    TapItemCommand.Execute(item.Id);
                }
            }
        }

        /// <summary>
        /// Behaves the same as adminList_ItemTapped, so both lists route taps to the same
        /// TapItemCommand with the item's Id.
        /// </summary>
        private void adminListDaAccettare_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData is AdminViaggioModel item)
            {
                if (TapItemCommand?.CanExecute(item.Id) == true)
                {
                    TapItemCommand.Execute(item.Id);
                }
            }
        }
    }
}
