/*
 * Shows an error on the tax-code input whenever it loses focus and the view model's IsCfValid
 * check fails, clears that error on refocus, and blocks the back button.
 */
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(DettagliCodiceFiscaleViewModel))]
    public partial class DettagliCodiceFiscalePage : ViewPage
    {
        public DettagliCodiceFiscalePage()
        {
            InitializeComponent();
        }

        void EntryCf_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Clearing the error on focus means it stays hidden while the user edits and returns
            // only after leaving the field.
            inputCf.HasError = false;
        }

        void EntryCf_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The view model decides validity; the page only mirrors the result on the input
            // layout.
            var result = (ViewModel as DettagliCodiceFiscaleViewModel).IsCfValid();

            inputCf.HasError = !result;
        }

        protected override bool OnBackButtonPressed()
        {
            //SEMPRE TRUE PER EVITARE CHE L'UTENTE POSSA TORNARE INDIETRO MODIFICANDO I DATI INSERITI
            return true;
        }
    }
}
