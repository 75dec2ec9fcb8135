using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Melbetra.Interfaces;

namespace Melbetra.Droid.Services
{
    [Nostromo.Dependency]
    public class KeyboardHelperDroid : IKeyboardHelper
    {
        /// <summary>
        /// Acts on the activity shown now, which Xamarin.Essentials tracks. Without one, nothing is
        /// hidden and focus stays where it is.
        /// </summary>
        public void DismissKeyboard()
        {
            Context context = Xamarin.Essentials.Platform.CurrentActivity ?? Application.Context;
            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                var token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                // Clearing focus after hiding the keyboard leaves no view focused in the window.
                activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
