/*
 * Collects billing details. The constructor sets the picker template, hides the back button and
 * installs a custom title view. The cached view model drives the rest: on appearing, the title
 * icon gets its close command and a subscription switches the postal code keyboard by country.
 * Focus handlers clear field errors and recheck them on blur.
 */
using System;
using FFImageLoading;
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using ReactiveUI;
using Syncfusion.XForms.MaskedEdit;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(DatiFatturazionePageViewModel))]
    public partial class DatiFatturazionePage : ViewPage
    {
        CustomTitleView titleView;
        /// <summary>
        /// Holds the country subscription made in OnAppearing. OnDisappearing disposes it, so
        /// repeated appearances do not stack subscriptions.
        /// </summary>
        IDisposable tokencap;
        public DatiFatturazionePage()
        {
            InitializeComponent();
            picker.ItemTemplate = CreateItemTemplate();
            NavigationPage.SetHasBackButton(this, false);

            titleView = new CustomTitleView();
            titleView.Title = Title;
            NavigationPage.SetTitleView(this, titleView);
        }

        DatiFatturazionePageViewModel datiFatturazionePageViewModel { get; set; }

        //HANDLE EVENTS
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            picker.IsOpen = true;
        }

        void EntryPiva_Focused(object sender, FocusEventArgs e)
        {
            // Clears the error while the user edits, then rechecks it once the field loses focus.
            inputPiva.HasError = false;
        }

        void EntryPiva_Unfocused(object sender, FocusEventArgs e)
        {
            inputPiva.HasError = !(ViewModel as DatiFatturazionePageViewModel).IsValid();
        }

        void EntryCf_Focused(object sender, FocusEventArgs e)
        {
            inputCf.HasError = false;
        }

        void EntryCf_Unfocused(object sender, FocusEventArgs e)
        {

            inputCf.HasError = !(ViewModel as DatiFatturazionePageViewModel).IsCfValid();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reassigned on each appearance; BindingContext must be a BaseViewModel by then.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;

            tokencap = this.WhenAnyValue(view => view.datiFatturazionePageViewModel.SelectedCountry)?.Subscribe(p =>
            {
                // Lowercasing makes both "IT" and "it" match, giving a numeric keyboard; any other
                // code gets a text keyboard.
                if (p.code.ToLower().Equals("it"))
                {
                    cap_entry.Keyboard = Keyboard.Numeric;
                }
                else
                {
                    cap_entry.Keyboard = Keyboard.Text;
                }
            });

        }

        protected override void OnDisappearing()
        {
            if (tokencap != null)
            {
                tokencap.Dispose();
                tokencap = null;
            }
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cached view model is what WhenAnyValue observes. It becomes null if the context
            // is another type.
            datiFatturazionePageViewModel = BindingContext as DatiFatturazionePageViewModel;
        }
    }
}
