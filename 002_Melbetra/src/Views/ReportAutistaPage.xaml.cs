using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(ReportAutistaPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportAutistaPage : ViewPage
    {
        public ReportAutistaPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A time counts as chosen only once the driver has closed its picker; the times the view
        /// model fills in on its own leave the flags as it set them.
        /// </summary>
        private void OraFine_Unfocused(object sender, FocusEventArgs e)
        {
            (ViewModel as ReportAutistaPageViewModel)?.SetOrarioFineSelected();
        }

        private void ScheduledTime_Unfocused(object sender, FocusEventArgs e)
        {
            (ViewModel as ReportAutistaPageViewModel)?.SetOrarioScheduledSelected();
        }

        private void PickupTime_Unfocused(object sender, FocusEventArgs e)
        {
            (ViewModel as ReportAutistaPageViewModel)?.SetOrarioPickupSelected();
        }
    }
}
