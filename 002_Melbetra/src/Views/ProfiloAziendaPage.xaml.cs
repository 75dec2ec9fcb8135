/*
 * Xamarin.Forms page for ProfiloAziendaPageViewModel that swaps the navigation bar's back button
 * for a CustomTitleView, whose icon tap runs the binding context's CloseCommand, wired each time
 * the page appears.
 */
using Nostromo;
using Xamarin.Forms;
using Syncfusion.XForms.ComboBox;
using FFImageLoading.Forms;
using Plugin.Media;
using Melbetra.ViewModels;
using Melbetra.Components;

namespace Melbetra.Views
{
    [ViewFor(typeof(ProfiloAziendaPageViewModel))]
    public partial class ProfiloAziendaPage : ViewPage
    {
        ProfiloAziendaPageViewModel ProfiloPageViewModel;
        CustomTitleView titleView;

        public ProfiloAziendaPage()
        {   
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            titleView = new CustomTitleView
            {
                Title = Title
            };
           
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reassigned on every appearance, so the command comes from the current binding
            // context, which must be a BaseViewModel.
            titleView.IconTapCommand = (this.BindingContext as BaseViewModel).CloseCommand;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Becomes null when the context is another type.
            ProfiloPageViewModel = BindingContext as ProfiloAziendaPageViewModel;
        }
    }
}
