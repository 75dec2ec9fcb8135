using Melbetra.Interfaces;
using Xamarin.Forms;

namespace Melbetra
{
    /// <summary>The base of the app's pages: a page whose view-model is its binding context.</summary>
    public class ViewPage : ContentPage
    {
        public object ViewModel => BindingContext;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnPropertyChanged(nameof(ViewModel));
        }

        /// <summary>Tells the view-model that the app has come back to the foreground.</summary>
        public void OnResume()
        {
            (ViewModel as IResumablePageViewModel)?.OnResume();
        }
    }
}
