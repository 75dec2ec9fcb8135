/*
 * Xamarin.Forms code-behind that builds the page from its compiled XAML and passes a tap on to the
 * view model's MakeCallToMelbetra method.
 */
using System;

using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Melbetra.ViewModels;

namespace Melbetra.Views
{
    [ViewFor(typeof(ViaggioEliminatoPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViaggioEliminatoPage : ViewPage
    {
        public ViaggioEliminatoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel is cast to the type named in the ViewFor attribute before the call.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (ViewModel as ViaggioEliminatoPageViewModel).MakeCallToMelbetra();
        }
    }
}
