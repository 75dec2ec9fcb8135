/*
 * Routes focus on this page's entries to its view model: the date handlers call ActiveCalendar,
 * true for the start and false for the end, and the company handler runs an awaited search.
 */
namespace Melbetra.Views {
    
    
    [global::Nostromo.ViewForAttribute(typeof(global::Melbetra.ViewModels.ServiziScambiatiPageViewModel))]
    public partial class ServiziScambiatiViewPage : Melbetra.Views.BaseRegistrationPageNoScroll {
        
        public Melbetra.ViewModels.ServiziScambiatiPageViewModel vm { get; private set; }
        
        public ServiziScambiatiViewPage() {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // The as-cast leaves vm null when ViewModel is another type, so the focus handlers
            // rely on a matching binding context.
            this.vm = ((object)this.ViewModel) as Melbetra.ViewModels.ServiziScambiatiPageViewModel;
        }
        
        private void DateFromEntry_Focused(object sender, global::Xamarin.Forms.FocusEventArgs e) {
            this.vm.ActiveCalendar(true);
        }
        
        private void DateToEntry_Focused(object sender, global::Xamarin.Forms.FocusEventArgs e) {
            this.vm.ActiveCalendar(false);
        }
        
        private async void Entry_Focused(object sender, global::Xamarin.Forms.FocusEventArgs e) {
            await this.vm.SearchAzienda();
            // Focus is dropped only after the search completes, so focusing the entry again starts
            // a new search.
            this.entryAzienda.Unfocus();
        }
    }
}
