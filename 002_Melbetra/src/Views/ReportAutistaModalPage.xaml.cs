/*
 * Code-behind for the view bound to ReportAutistaModalPageViewModel that shows a calendar as an
 * overlay: focusing the entry opens the calendar and background layers, cancel hides both, and OK
 * hides them only once a date is picked.
 */
using Nostromo;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml; 
using Melbetra.ViewModels;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Melbetra.Views
{
    [ViewFor(typeof(ReportAutistaModalPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportAutistaModalPage : ViewPage
    {
        public ReportAutistaModalPage()
        {
            InitializeComponent();
            // The minimum date is fixed when the page is constructed and is not refreshed
            // afterwards.
            calendar.MinDate = DateTime.Now;
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            var entryNumero = sender as Entry;
            // Dropping focus right away lets the entry act only as a trigger for the calendar
            // overlay.
            entryNumero.Unfocus(); 
            calendarBackgroundLayer.IsVisible = true;
            calendarLayer.IsVisible = true;
        }

        private void AnnullaButton_Clicked(object sender, EventArgs e)
        {
            calendarLayer.IsVisible = false;
            calendarBackgroundLayer.IsVisible = false;
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            // With no date selected, OK leaves the overlay open.
            if (calendar.SelectedDate.HasValue)
            {
                calendarLayer.IsVisible = false;
                calendarBackgroundLayer.IsVisible = false;
            }
        }    
    }
}
