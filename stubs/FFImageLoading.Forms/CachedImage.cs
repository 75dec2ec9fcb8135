// Stand-in for FFImageLoading's CachedImage (assembly FFImageLoading.Forms), written from this app's callers.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view. Source, SourceProperty and Aspect are the ones of Xamarin.Forms' Image; this
    /// adds the placeholders shown while loading and on error, and the transformations applied to
    /// the picture. Nothing is decoded here: the view holds its values.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: _ => new List<ITransformation>());

        /// <summary>Shown when the source cannot be loaded.</summary>
        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        /// <summary>Shown while the source loads.</summary>
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        /// <summary>Applied in order to the loaded picture; XAML adds to this list.</summary>
        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }
    }
}
