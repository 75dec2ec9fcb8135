/*
 * Page code-behind that turns UI events into view model searches: focusing either entry, or
 * tapping its tap recognizer, calls SearchAutisti or SearchMezzi on the view model. Each handler
 * reads ViewModel again on every event and skips the search when it is not an
 * AssegnaAutistaPageViewModel.
 */
using System;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ViewFor(typeof(AssegnaAutistaPageViewModel))]
    public partial class AssegnaAutistaPage : BaseRegistrationPageNoScroll
    {
        #region constructor
        public AssegnaAutistaPage()
        {
            InitializeComponent();
        }
        #endregion

        #region ui event handle
        void Entry_Autisti_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The entry is used only as a trigger: the search starts and the entry is then
            // unfocused, even when no view model is bound, so focus does not stay on it.
            var viewModel = ViewModel as AssegnaAutistaPageViewModel;
            viewModel?.SearchAutisti();
            (sender as Entry).Unfocus();
        }

        void Entry_Mezzi_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            var viewModel = ViewModel as AssegnaAutistaPageViewModel;
            viewModel?.SearchMezzi();
            (sender as Entry).Unfocus();
        }

        /// <summary>
        /// The returned task is awaited here; because the handler is async void, an exception from
        /// the search is raised on the UI context.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var viewModel = ViewModel as AssegnaAutistaPageViewModel;
            if (viewModel != null)
                await viewModel.SearchAutisti();
        }

        /// <summary>
        /// Same pattern as the handler above, but for SearchMezzi.
        /// </summary>
        async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            var viewModel = ViewModel as AssegnaAutistaPageViewModel;
            if (viewModel != null)
                await viewModel.SearchMezzi();
        }
        #endregion
    }
}
