/*
 * Code-behind for a booking confirmation page bound to BookingConfermaViewModel. When the binding
 * context arrives, it picks a navigation title view from the view model's icon flags, tints the
 * details container in edit mode, drops the map when it is not wanted, and listens for map
 * navigation. OnAppearing then hands the view model's commands to whichever title views were
 * created, so those commands are wired only if the binding context was set before the page
 * appears. In edit mode, focus-loss and rich-text change handlers copy edited view-model values
 * into ViaggioTemp and run CheckTripChangesCommand.
 */
using System;
using Melbetra.Components;
using Melbetra.Views;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melbetra.ViewModels;
using System.Reactive.Linq;
using Syncfusion.XForms.RichTextEditor;
using System.Text.RegularExpressions;

namespace Melbetra.Views
{
    [ViewFor(typeof(BookingConfermaViewModel))]
    public partial class BookingConfermaPage : ViewPage
    {
        IDisposable token;

        BookingConfermaViewModel BookingConfermaViewModel { get; set; }
        /// <summary>
        /// The title views are created in OnBindingContextChanged and stay null unless their
        /// matching flag was true, which is why OnAppearing null-checks each one.
        /// </summary>
        CloseTitleView closeTitleView { get; set; }
        HomeTitleView homeTitleView { get; set; }
        DeleteViaggioTitleView deleteViaggioTitleView { get; set; }

        public BookingConfermaPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast gives null for any other context type, and the null-conditional checks
            // below then skip every branch.
            BookingConfermaViewModel = this.BindingContext as BookingConfermaViewModel;

            // The three checks are independent. If several flags are true, each view is created
            // but the last SetTitleView wins (delete over home over close), while OnAppearing
            // still assigns commands to all of them.
            if (BookingConfermaViewModel?.ShowCloseIcon ?? false)
            {
                NavigationPage.SetHasBackButton(this, false);
                closeTitleView = new CloseTitleView();
                NavigationPage.SetTitleView(this, closeTitleView);
            }

            if (BookingConfermaViewModel?.ShowHomeIcon ?? false)
            {
                NavigationPage.SetHasBackButton(this, false);
                homeTitleView = new HomeTitleView();
                NavigationPage.SetTitleView(this, homeTitleView);
            }

            if (BookingConfermaViewModel?.ShowDeleteIcon ?? false)
            {
                NavigationPage.SetHasBackButton(this, false);
                deleteViaggioTitleView = new DeleteViaggioTitleView();
                NavigationPage.SetTitleView(this, deleteViaggioTitleView);
            }

            // Comparing with true turns a null view model or null EditableItems into false.
            if (BookingConfermaViewModel?.EditableItems?.EditMode == true)
            {
                dettagliViaggioContainer.BackgroundColor = Color.FromHex("#f1f1f7");
            }

            // Negation lifts over bool?, so a null view model gives null, and ?? false keeps the
            // map. Only a view model with ShowMappa false gives true and removes it.
            if (!BookingConfermaViewModel?.ShowMappa ?? false)
            {
                // Assumes the map sits directly in a Grid. After removal the map field still
                // refers to the control, so the subscription below still compiles and runs.
                var g = map.Parent as Grid;
                g.Children.Remove(map);
            }

            // Runs on every binding-context change, so each change adds another handler.
            map.Navigated += Map_Navigated;
        }

        /// <summary>
        /// After each page load in the map web view, reads the JavaScript value shortestroute. A
        /// non-empty result is pushed into the view model only when ViaggioModified is set. Any
        /// exception, including a null view model, is swallowed because this is an async void
        /// handler.
        /// </summary>
        async void Map_Navigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                string dir = await map.EvaluateJavaScriptAsync("shortestroute");

                if (!string.IsNullOrEmpty(dir) && BookingConfermaViewModel.ViaggioModified)
                {
                    BookingConfermaViewModel.UpdateViaggioWithDirections(dir);
                }
            }
            catch { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (closeTitleView != null)
            {
                // The close and home icons both cancel the trip through AnnullaViaggioCommand.
                closeTitleView.IconTapCommand = BookingConfermaViewModel.AnnullaViaggioCommand;
            }

            if (homeTitleView != null)
            {
                homeTitleView.IconTapCommand = BookingConfermaViewModel.AnnullaViaggioCommand;
            }

            if (deleteViaggioTitleView != null)
            {
                deleteViaggioTitleView.DeleteViaggioCommand = BookingConfermaViewModel.DeleteViaggioCommand;
                // The delete title view gets two commands: one deletes the trip and the icon tap
                // goes back.
                deleteViaggioTitleView.IconTapCommand = BookingConfermaViewModel.BackCommand;
            }
        }

        protected override void OnDisappearing()
        {
            token?.Dispose();
            token = null;

            base.OnDisappearing();
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms that the hardware back press was handled, so the page
        /// is not popped and the user must leave through the title-view icons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Each Unfocused handler follows the same pattern: only in edit mode, and only when
        /// CheckTripChangesCommand can run, copy one edited value into ViaggioTemp and then execute
        /// the command.
        /// </summary>
        void NumeroPersone_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.NumeroPersone = BookingConfermaViewModel.NumeroPersone;
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void NumeroBagagliStiva_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                // Both baggage counts go through the NoteBagagliText format string as arguments 0
                // and 1, so editing either field rewrites the whole combined note.
                BookingConfermaViewModel.ViaggioTemp.Spieg_extra = string.Format(BookingConfermaViewModel.NoteBagagliText, BookingConfermaViewModel.NumeroBagagliStiva, BookingConfermaViewModel.NumeroBagagliMano);
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void NumeroBagagliMano_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.Spieg_extra = string.Format(BookingConfermaViewModel.NoteBagagliText, BookingConfermaViewModel.NumeroBagagliStiva, BookingConfermaViewModel.NumeroBagagliMano);
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void NumeroTrenoVolo_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                // Newlines become " <br>" so line breaks survive as markup. A null value stays
                // null through the ?. operator.
                BookingConfermaViewModel.ViaggioTemp.IndicazioneVolo = BookingConfermaViewModel.NumeroTrenoVolo?.Replace(Environment.NewLine, " <br>");
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Note_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.DescrizioneViaggio = BookingConfermaViewModel.Note?.Replace(Environment.NewLine, " <br>");
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Cdc_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.cdc = BookingConfermaViewModel.Cdc;
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Commessa_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.Commessa = BookingConfermaViewModel.Commessa;
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Campo4_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.Campo4 = BookingConfermaViewModel.Campo4;
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Campo2_Unfocused(object sender, FocusEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null))
            {
                BookingConfermaViewModel.ViaggioTemp.Campo2 = BookingConfermaViewModel.Campo2;
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        /// <summary>
        /// Uses the Entry only as a tap target. When EditImporti is set it opens payment-method
        /// selection, and the Entry is always unfocused afterward so no keyboard editing happens.
        /// </summary>
        void Entry_Focused_MetodiDiPagamento(object sender, FocusEventArgs e)
        {
            if (this.ViewModel is BookingConfermaViewModel vm && vm.EditImporti)
            {
                vm.SelectMetodoDiPagamento();
            }

            (sender as Entry).Unfocus();
        }

        /// <summary>
        /// TextChanged fires on every edit. The equalsCleanFields check skips the update when the
        /// stored and edited texts differ only in markup or newlines.
        /// </summary>
        void NumeroTrenoVolo_TextChanged(object sender, Syncfusion.XForms.RichTextEditor.TextChangedEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null) && !equalsCleanFields(BookingConfermaViewModel.ViaggioTemp.IndicazioneVolo, BookingConfermaViewModel.NumeroTrenoVolo))
            {
                // Tags are stripped after the newline swap, so the inserted <br> is removed too.
                // For example, "AZ1" + NewLine + "FR" becomes "AZ1 <br>FR" and then "AZ1 FR".
                // Note_TextChanged keeps its <br>.
                BookingConfermaViewModel.ViaggioTemp.IndicazioneVolo = Regex.Replace(BookingConfermaViewModel.NumeroTrenoVolo?.Replace(Environment.NewLine, " <br>"), @"<.*?>", string.Empty);
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        void Note_TextChanged(object sender, Syncfusion.XForms.RichTextEditor.TextChangedEventArgs e)
        {
            if (BookingConfermaViewModel.EditableItems.EditMode && BookingConfermaViewModel.CheckTripChangesCommand.CanExecute(null) && !equalsCleanFields(BookingConfermaViewModel.ViaggioTemp.DescrizioneViaggio, BookingConfermaViewModel.Note))
            {
                BookingConfermaViewModel.ViaggioTemp.DescrizioneViaggio = BookingConfermaViewModel.Note?.Replace(Environment.NewLine, " <br>");
                BookingConfermaViewModel.CheckTripChangesCommand.Execute(null);
            }
        }

        /// <summary>
        /// Compares two texts after normalising them. Null or whitespace becomes empty, newlines
        /// become " &lt;br&gt;", and every &lt;...&gt; tag is removed through a lazy match, one tag
        /// at a time. For example, "&lt;p&gt;Ciao&lt;/p&gt;" and "Ciao" both reduce to "Ciao", so
        /// the result is true. The final comparison is ordinal and case-sensitive.
        /// </summary>
        private bool equalsCleanFields(string s1, string s2)
        {
            string s1clean = string.IsNullOrWhiteSpace(s1) ? string.Empty : Regex.Replace(s1?.Replace(Environment.NewLine, " <br>"), @"<.*?>", string.Empty);
            string s2clean = string.IsNullOrWhiteSpace(s2) ? string.Empty : Regex.Replace(s2?.Replace(Environment.NewLine, " <br>"), @"<.*?>", string.Empty);
            return s1clean.Equals(s2clean);
        }
    }
}
