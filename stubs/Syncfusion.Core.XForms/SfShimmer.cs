// Stand-in for Syncfusion's SfShimmer (assembly Syncfusion.Core.XForms), written from this app's callers.
// A Grid that holds Content and CustomView in one cell and shows CustomView (the loading placeholder) while IsActive
// is true and Content otherwise.
using Xamarin.Forms;

namespace Syncfusion.XForms.Shimmer
{
    [ContentProperty(nameof(Content))]
    public class SfShimmer : Grid
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(SfShimmer), null,
            propertyChanged: (b, o, n) => ((SfShimmer)b).PlaceView((View)o, (View)n));

        public static readonly BindableProperty CustomViewProperty = BindableProperty.Create(
            nameof(CustomView), typeof(View), typeof(SfShimmer), null,
            propertyChanged: (b, o, n) => ((SfShimmer)b).PlaceView((View)o, (View)n));

        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(
            nameof(IsActive), typeof(bool), typeof(SfShimmer), true,
            propertyChanged: (b, o, n) => ((SfShimmer)b).UpdateVisibility());

        /// <summary>
        /// Color and WaveColor are only stored here and nothing is drawn with them, unlike
        /// Syncfusion's SfShimmer, which paints its placeholder in Color and animates a wave of
        /// WaveColor across it.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(SfShimmer), Color.Default);

        public static readonly BindableProperty WaveColorProperty = BindableProperty.Create(
            nameof(WaveColor), typeof(Color), typeof(SfShimmer), Color.Default);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public View CustomView
        {
            get => (View)GetValue(CustomViewProperty);
            set => SetValue(CustomViewProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color WaveColor
        {
            get => (Color)GetValue(WaveColorProperty);
            set => SetValue(WaveColorProperty, value);
        }

        private void PlaceView(View oldView, View newView)
        {
            if (oldView != null)
                Children.Remove(oldView);
            if (newView != null)
                Children.Add(newView);
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // With no CustomView, this stub shows nothing while IsActive is true, while
            // Syncfusion's SfShimmer draws a built-in placeholder.
            if (CustomView != null)
                CustomView.IsVisible = IsActive;
            if (Content != null)
                Content.IsVisible = !IsActive;
        }
    }
}
