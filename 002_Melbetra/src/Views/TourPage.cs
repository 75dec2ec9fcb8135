/*
 * Code-behind for a page bound to TourViewModel, in which an autocomplete box drives two things: a
 * chosen city is passed to the view model's filtraTour, and a hint label shows only while the box
 * holds text.
 */
using Melbetra.ViewModels;
using Nostromo;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Melbetra.Views
{
    [ViewFor (typeof (TourViewModel))]
    public partial class TourPage : ViewPage
    {
        TourViewModel TourViewModel { get; set; }

        public TourPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
        }

        private void autoComplete_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            // The view model is read from BindingContext at each selection, so the property stays
            // unset until the first selection.
            TourViewModel = this.BindingContext as TourViewModel;
            // With no selected item, the empty string is passed on.
            var value = "";
            if (this.autoComplete.SelectedItem != null)
            {
                value = (this.autoComplete.SelectedItem as CitiesPartenzaModel).City;
            }
            TourViewModel.filtraTour(value);
        }

        void AutoComplete_OnValueChanged(
            object sender,
            Syncfusion.SfAutoComplete.XForms.ValueChangedEventArgs e)
        {
            // Null or empty text both hide the hint.
            if (string.IsNullOrEmpty(this.autoComplete.Text))
            {
                this.labelHint.IsVisible = false;
                return;
            }

            this.labelHint.IsVisible = true;
        }
    }
}
