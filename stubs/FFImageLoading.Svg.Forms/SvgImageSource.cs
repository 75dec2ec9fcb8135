// Stand-in for FFImageLoading's SvgImageSource (assembly FFImageLoading.Svg.Forms), written from this app's callers.
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// An image source for an SVG, usable wherever Xamarin.Forms takes an ImageSource (the app
    /// sets it as an Image's Source). It wraps the source of the SVG file and the text
    /// replacements made in the SVG before it is drawn.
    /// </summary>
    public class SvgImageSource : ImageSource
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SvgImageSource),
                propertyChanged: OnSvgChanged);

        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgImageSource),
                propertyChanged: OnSvgChanged);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Dictionary<string, string> ReplaceStringMap
        {
            get => (Dictionary<string, string>)GetValue(ReplaceStringMapProperty);
            set => SetValue(ReplaceStringMapProperty, value);
        }

        public override bool IsEmpty => Source == null || Source.IsEmpty;

        // Tells the Image that shows this source that the picture changed.
        static void OnSvgChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SvgImageSource)bindable).OnSourceChanged();
        }
    }
}
