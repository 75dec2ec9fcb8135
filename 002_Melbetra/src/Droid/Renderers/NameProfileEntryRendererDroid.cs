/*
 * Android EntryRenderer that strips the native field's background and padding and makes its text
 * black, so only the text shows. When Control is null it changes nothing.
 */
using Android.Content;
using Melbetra.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Melbetra.Droid.Renderers
{
    public class NameProfileEntryRendererDroid : EntryRenderer
    {
        public NameProfileEntryRendererDroid(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                return;
            }
            Control.Background = null;
            Control.SetPadding(0, 0, 0, 0);
            Control.SetTextColor(Xamarin.Forms.Color.Black.ToAndroid());
        }
    }
}
