// Stand-in for XFPINView's PINView (assembly XFPINView), written from this app's callers.
using XFPINView.Helpers;
using Xamarin.Forms;

namespace XFPINView
{
    /// <summary>
    /// A row of PINLength boxes, one character each. PINValue holds what was typed (two-way by
    /// default) and is cut to PINLength characters. When the last box is filled and
    /// AutoDismissKeyboard is set, the view gives up the focus, which closes the keyboard.
    /// </summary>
    public class PINView : View
    {
        public static readonly BindableProperty PINValueProperty =
            BindableProperty.Create(nameof(PINValue), typeof(string), typeof(PINView), string.Empty,
                BindingMode.TwoWay, coerceValue: CoercePINValue, propertyChanged: OnPINValueChanged);

        public static readonly BindableProperty PINLengthProperty =
            BindableProperty.Create(nameof(PINLength), typeof(int), typeof(PINView), 4,
                propertyChanged: OnPINLengthChanged);

        public static readonly BindableProperty BoxSizeProperty =
            BindableProperty.Create(nameof(BoxSize), typeof(double), typeof(PINView), 50d);

        public static readonly BindableProperty BoxShapeProperty =
            BindableProperty.Create(nameof(BoxShape), typeof(BoxShapeType), typeof(PINView), BoxShapeType.Squere);

        public static readonly BindableProperty BoxBackgroundColorProperty =
            BindableProperty.Create(nameof(BoxBackgroundColor), typeof(Color), typeof(PINView), Color.Default);

        public static readonly BindableProperty BoxBorderColorProperty =
            BindableProperty.Create(nameof(BoxBorderColor), typeof(Color), typeof(PINView), Color.Default);

        public static readonly BindableProperty BoxFocusColorProperty =
            BindableProperty.Create(nameof(BoxFocusColor), typeof(Color), typeof(PINView), Color.Default);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(PINView), Color.Default);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(PINView), false);

        public static readonly BindableProperty AutoDismissKeyboardProperty =
            BindableProperty.Create(nameof(AutoDismissKeyboard), typeof(bool), typeof(PINView), false);

        public static readonly BindableProperty PINInputTypeProperty =
            BindableProperty.Create(nameof(PINInputType), typeof(PINInputType), typeof(PINView), PINInputType.AlphaNumeric);

        /// <summary>The characters typed so far, at most PINLength of them.</summary>
        public string PINValue
        {
            get => (string)GetValue(PINValueProperty);
            set => SetValue(PINValueProperty, value);
        }

        /// <summary>The number of boxes, so the most characters PINValue holds.</summary>
        public int PINLength
        {
            get => (int)GetValue(PINLengthProperty);
            set => SetValue(PINLengthProperty, value);
        }

        public double BoxSize
        {
            get => (double)GetValue(BoxSizeProperty);
            set => SetValue(BoxSizeProperty, value);
        }

        public BoxShapeType BoxShape
        {
            get => (BoxShapeType)GetValue(BoxShapeProperty);
            set => SetValue(BoxShapeProperty, value);
        }

        public Color BoxBackgroundColor
        {
            get => (Color)GetValue(BoxBackgroundColorProperty);
            set => SetValue(BoxBackgroundColorProperty, value);
        }

        public Color BoxBorderColor
        {
            get => (Color)GetValue(BoxBorderColorProperty);
            set => SetValue(BoxBorderColorProperty, value);
        }

        /// <summary>The border colour of the box that takes the next character.</summary>
        public Color BoxFocusColor
        {
            get => (Color)GetValue(BoxFocusColorProperty);
            set => SetValue(BoxFocusColorProperty, value);
        }

        /// <summary>The colour of the characters.</summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>Shows each character as a dot.</summary>
        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        /// <summary>Closes the keyboard once every box is filled.</summary>
        public bool AutoDismissKeyboard
        {
            get => (bool)GetValue(AutoDismissKeyboardProperty);
            set => SetValue(AutoDismissKeyboardProperty, value);
        }

        public PINInputType PINInputType
        {
            get => (PINInputType)GetValue(PINInputTypeProperty);
            set => SetValue(PINInputTypeProperty, value);
        }

        static object CoercePINValue(BindableObject bindable, object value)
        {
            var text = (string)value;
            var length = ((PINView)bindable).PINLength;
            if (text != null && length >= 0 && text.Length > length)
                return text.Substring(0, length);
            return text;
        }

        static void OnPINValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (PINView)bindable;
            var text = (string)newValue;
            if (view.AutoDismissKeyboard && text != null && text.Length == view.PINLength)
                view.Unfocus();
        }

        // A shorter row drops the characters past its last box.
        static void OnPINLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (PINView)bindable;
            var text = view.PINValue;
            var length = (int)newValue;
            if (text != null && length >= 0 && text.Length > length)
                view.PINValue = text.Substring(0, length);
        }
    }
}
