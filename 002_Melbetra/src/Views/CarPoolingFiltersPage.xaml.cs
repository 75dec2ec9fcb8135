/*
 * Code-behind for the carpooling filter page. The constructor sets a centred title label and a
 * back button. The handlers pass each partenza and arrivo choice from two autocomplete controls to
 * the view model. Every handler reads ViewModel into Vm again before using it, so the field
 * carries no state from one event to the next.
 */
using System;

using Melbetra.ViewModels;

using Nostromo;

using Syncfusion.SfAutoComplete.XForms;

using Xamarin.Forms;

namespace Melbetra.Views
{    [ViewFor(typeof(CarPoolingFiltersViewModel))]
    public partial class CarPoolingFiltersPage : ViewPage
    {
        /// <summary>
        /// Set again at the start of each event handler, not in the constructor.
        /// </summary>
        public CarPoolingFiltersViewModel Vm;
        public CarPoolingFiltersPage()
        {
            InitializeComponent();
            NavigationPage.SetTitleView(this, new Label
            {
                Text = "CARPOOLING",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 65, 0),
                FontFamily = "Montserrat"
            });
            NavigationPage.SetHasBackButton(this, true);
        }

        void partenzaSelected(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            Vm = ViewModel as CarPoolingFiltersViewModel;
            Vm.savePartenza((string)e.Value);
        }

        void arrivoSelected(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            Vm = ViewModel as CarPoolingFiltersViewModel;
            Vm.saveArrivo((string)e.Value);
        }

        void partenzaCleared(object sender, Syncfusion.SfAutoComplete.XForms.ValueChangedEventArgs e)
        {
            Vm = ViewModel as CarPoolingFiltersViewModel;
            // Only a null or empty value counts as a clear; other value changes are left to the
            // selection handlers.
            if (String.IsNullOrEmpty((string)e.Value))
            {
                // Empties the bound text as well as the saved partenza value, so the two stay in
                // step.
                Vm.PartenzaText = "";
                Vm.savePartenza("");
            }
        }

        void arrivoCleared(object sender, Syncfusion.SfAutoComplete.XForms.ValueChangedEventArgs e)
        {
            Vm = ViewModel as CarPoolingFiltersViewModel;
            if (String.IsNullOrEmpty((string)e.Value))
            {
                Vm.ArrivoText = "";
                Vm.saveArrivo("");
            }
        }
    }
}
