// Stand-in for Syncfusion's SfCheckBox (assembly Syncfusion.Buttons.XForms), written from this app's callers.
// A Xamarin.Forms CheckBox (IsChecked, two-way) with the text settings the app's XAML gives it.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfCheckBox : CheckBox
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            nameof(CornerRadius), typeof(double), typeof(SfCheckBox), 0d);

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(SfCheckBox), null);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(SfCheckBox), 14d);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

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
