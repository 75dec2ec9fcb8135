// Stand-in for Syncfusion's LabelStyle (assembly Syncfusion.Core.XForms), written from this app's callers.
// The font settings of a text input layout's hint. It is an Element whose parent is the layout that uses it, so
// {DynamicResource} values reach it.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public class LabelStyle : Element
    {
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(LabelStyle), null);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(LabelStyle), 14d);

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
