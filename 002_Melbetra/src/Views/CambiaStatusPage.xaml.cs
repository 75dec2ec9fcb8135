/*
 * Code-behind for a page that shows seven Syncfusion progress steps and lets the user pick a new
 * status from a combo box. A selection is passed to the view model through StatusScelto, and the
 * page then reads one value per step back from the view model and casts it to StepStatus.
 * OnAppearing paints the same seven steps and wires the close icon. The custom title view replaces
 * the back button and takes its title from the binding context.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(CambiaStatusPageViewModel))]
    public partial class CambiaStatusPage : BaseRegistrationPageNoScroll
    {

        /// <summary>
        /// Created in the constructor and reused by OnAppearing and OnBindingContextChanged, which
        /// is why the latter checks it for null.
        /// </summary>
        private CloseTitleView closeTitleView;

        public CambiaStatusPage()
        {
            InitializeComponent();

            // The back button is hidden, so the close icon in the title view is the way off the
            // page.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // Starts with the page's own Title, and OnBindingContextChanged later overwrites it
            // with the view model's Title.
            closeTitleView = new CloseTitleView() { Title = this.Title };
            Xamarin.Forms.NavigationPage.SetTitleView(this, closeTitleView);
        }

        private void cbStatus_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // ViewModel must be a CambiaStatusPageViewModel here, because a null vm would throw on
            // the next line.
            var vm = ViewModel as CambiaStatusPageViewModel;
            // The view model has to update its step values here, before they are read below.
            vm.StatusScelto(e.Value.ToString());

            // All seven steps are reset to NotStarted before each one is given its new value.
            this.stepFatturato.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepDaFatturare.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepConcluso.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepInCorso.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepAutistaConfermato.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepAssegnato.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;
            this.stepPrenotato.Status = Syncfusion.XForms.ProgressBar.StepStatus.NotStarted;

            // Each step then takes the state the view model holds for the picked status, so only
            // the steps up to the chosen status are marked.
            this.stepFatturato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Fatturato;
            this.stepDaFatturare.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.DaFatturare;
            this.stepConcluso.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Concluso;
            this.stepInCorso.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.InCorso;
            this.stepAutistaConfermato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.AutistaConfermato;
            this.stepAssegnato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Assegnato;
            this.stepPrenotato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Prenotato;
        }

        private void StatusStepTapped(object sender, Syncfusion.XForms.ProgressBar.StepTappedEventArgs e)
        {

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var vm = ViewModel as CambiaStatusPageViewModel;
            // Each view model property holds a number that is cast straight to the StepStatus
            // enum, so its values must match that enum's members.
            this.stepPrenotato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Prenotato;
            this.stepAssegnato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Assegnato;
            this.stepAutistaConfermato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.AutistaConfermato;
            this.stepInCorso.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.InCorso;
            this.stepConcluso.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Concluso;
            this.stepDaFatturare.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.DaFatturare;
            this.stepFatturato.Status = (Syncfusion.XForms.ProgressBar.StepStatus)vm.Fatturato;
            // Set on every appearance, so the close icon always runs the current binding context's
            // CloseModalCommand.
            closeTitleView.IconTapCommand = (BindingContext as BaseViewModel).CloseModalCommand;
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Covers a binding context change that happens before the constructor has created the
            // title view, and also a cleared binding context.
            if (closeTitleView != null && BindingContext != null)
            {
                closeTitleView.Title = (BindingContext as BaseViewModel).Title;
            }
        }
    }

}
