/*
 * Code-behind for a page bound to RichiestaUtenteAziendaleViewModel. Tapping an item in the hints
 * list passes it to the view model as the selected MasterInfo. When the page appears, it adds an
 * "Ignora" toolbar item bound to the view model's IgnoraCommand if the page can be skipped. It
 * also sizes the search row from a platform-specific resource.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nostromo;
using Melbetra.ViewModels;
using Melbetra.Interfaces;
using Melbetra.Behaviour;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ViewFor(typeof(RichiestaUtenteAziendaleViewModel))]
    public partial class RichiestaUtenteAziendalePage : BaseRegistrationPageNoScroll
    {


        public RichiestaUtenteAziendalePage()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// The tapped item is cast with `as`, so an item that is not a MasterInfo sets
        /// SelectedMasterInfo to null.
        /// </summary>
        void resultHintsContainerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (base.BindingContext as RichiestaUtenteAziendaleViewModel).SelectedMasterInfo = e.Item as Melbetra.Authentication.MasterInfo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the binding context is missing or is another type, the null check gives false and
            // no toolbar item is added.
            if ((base.BindingContext as RichiestaUtenteAziendaleViewModel)?.CanSkipPage ?? false)
            {
                this.ToolbarItems.Add(new ToolbarItem
                {
                    Text = Container.Default.Resolve<IAppCatalog>().GetValue("Ignora"),
                    Command = (base.BindingContext as RichiestaUtenteAziendaleViewModel)?.IgnoraCommand
                });
            }

            // Both resources must hold a boxed double, or the cast throws.
            double height = Device.RuntimePlatform.Equals(Device.iOS) ?
                            (double)Application.Current.Resources["rcm_HintGridRowHeightiOS"] : (double)Application.Current.Resources["rcm_HintGridRowHeightAndroid"];
            rowSearchHeight.Height = new GridLength(height);
        }

    }
}
