using Melbetra.Models;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminViaggiListView : ContentView
    {
        public static readonly BindableProperty TapItemCommandProperty =
            BindableProperty.Create(nameof(TapItemCommand), typeof(ICommand), typeof(AdminViaggiListView));

        public static readonly BindableProperty IsViaggiRefreshingProperty =
            BindableProperty.Create(nameof(IsViaggiRefreshing), typeof(bool), typeof(AdminViaggiListView));

        /// <summary>
        /// Defaults to true, so the first button shows unless a binding sets false.
        /// </summary>
        public static readonly BindableProperty ShowFirstButtonProperty =
        BindableProperty.Create(nameof(ShowFirstButton), typeof(bool), typeof(AdminViaggiListView), true);

        /// <summary>
        /// Defaults to true, so the add control shows unless a binding sets false.
        /// </summary>
        public static readonly BindableProperty ShowAddNuovoViaggioProperty =
        BindableProperty.Create(nameof(ShowAddNuovoViaggio), typeof(bool), typeof(AdminViaggiListView), true);

        public static readonly BindableProperty RefreshViaggiCommandProperty =
            BindableProperty.Create(nameof(RefreshViaggiCommand), typeof(ICommand), typeof(AdminViaggiListView));

        public static readonly BindableProperty FirstButtonCommandProperty =
        BindableProperty.Create(nameof(FirstButtonCommand), typeof(ICommand), typeof(AdminViaggiListView));

        public static readonly BindableProperty FirstButtonTextProperty =
            BindableProperty.Create(nameof(FirstButtonText), typeof(string), typeof(AdminViaggiListView));

        public static readonly BindableProperty NuovoViaggioCommandProperty =
            BindableProperty.Create(nameof(NuovoViaggioCommand), typeof(ICommand), typeof(AdminViaggiListView));

        /// <summary>
        /// viaggiChanged runs only when a different list instance is assigned. Adding or removing
        /// items in the same IList does not raise it.
        /// </summary>
        public static readonly BindableProperty ViaggiProperty =
            BindableProperty.Create(nameof(Viaggi), typeof(IList<AdminViaggioModel>), typeof(AdminViaggiListView), propertyChanged : viaggiChanged);

        /// <summary>
        /// viaggiDaAccettareChanged, likewise, fires only on assignment of a new list instance, not
        /// on item changes.
        /// </summary>
        public static readonly BindableProperty ViaggiDaAccettareProperty =
            BindableProperty.Create(nameof(ViaggiDaAccettare), typeof(IList<AdminViaggioModel>), typeof(AdminViaggiListView), propertyChanged: viaggiDaAccettareChanged);

        public static readonly BindableProperty ViaggiDaAccettareSelectedProperty =
            BindableProperty.Create(nameof(ViaggiDaAccettareSelected), typeof(bool), typeof(AdminViaggiListView));

        public static readonly BindableProperty ViaggiTabCommandProperty =
            BindableProperty.Create(nameof(ViaggiTabCommand), typeof(ICommand), typeof(AdminViaggiListView));

        public AdminViaggiListView()
        {
            InitializeComponent();

            // The factory runs for each cell the list creates. Each AdminViaggiCell gets its own
            // NameScope, so x:Name lookups inside one cell resolve within that cell and do not
            // clash with identically named elements in other cells.
            DataTemplate dataListDaAccettareTemplate = new DataTemplate(() =>
            {
                AdminViaggiCell viaggiCell = new AdminViaggiCell();
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viaggiCell, nameScope);
                return viaggiCell;
            });

            // Must come after InitializeComponent, which assigns adminListDaAccettare; before that
            // call the field is null.
            this.adminListDaAccettare.ItemTemplate = dataListDaAccettareTemplate;
        }
   
    }
}
