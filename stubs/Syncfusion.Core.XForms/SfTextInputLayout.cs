// Stand-in for Syncfusion's SfTextInputLayout and its enums (assembly Syncfusion.Core.XForms), written from this app's callers.
// A one-row Grid that lays out LeadingView, InputView and TrailingView side by side and keeps the hint, error and
// colour settings; the views stay in the element tree, so they bind to the page's view-model.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled,
        Outlined,
        None
    }

    public enum ViewPosition
    {
        Inside
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : Grid
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(
            nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).PlaceView((View)o, (View)n, 1));

        public static readonly BindableProperty LeadingViewProperty = BindableProperty.Create(
            nameof(LeadingView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).PlaceView((View)o, (View)n, 0));

        public static readonly BindableProperty TrailingViewProperty = BindableProperty.Create(
            nameof(TrailingView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).PlaceView((View)o, (View)n, 2));

        /// <summary>
        /// LeadingViewPosition is stored but never used for layout, and ViewPosition lacks Outside,
        /// unlike Syncfusion's enum, which can place the leading view outside the container.
        /// </summary>
        public static readonly BindableProperty LeadingViewPositionProperty = BindableProperty.Create(
            nameof(LeadingViewPosition), typeof(ViewPosition), typeof(SfTextInputLayout), ViewPosition.Inside);

        /// <summary>
        /// Hint, ErrorText, HasError, ContainerType and both colours are only stored, so no hint,
        /// error line or container is drawn, unlike Syncfusion's SfTextInputLayout, which floats
        /// the hint, shows ErrorText under the input when HasError is true, and paints the
        /// container and focus colours.
        /// </summary>
        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            nameof(Hint), typeof(string), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty HintLabelStyleProperty = BindableProperty.Create(
            nameof(HintLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).AdoptStyle((LabelStyle)o, (LabelStyle)n));

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(
            nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);

        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(
            nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty UnfocusedColorProperty = BindableProperty.Create(
            nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public SfTextInputLayout()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public View LeadingView
        {
            get => (View)GetValue(LeadingViewProperty);
            set => SetValue(LeadingViewProperty, value);
        }

        public View TrailingView
        {
            get => (View)GetValue(TrailingViewProperty);
            set => SetValue(TrailingViewProperty, value);
        }

        public ViewPosition LeadingViewPosition
        {
            get => (ViewPosition)GetValue(LeadingViewPositionProperty);
            set => SetValue(LeadingViewPositionProperty, value);
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public LabelStyle HintLabelStyle
        {
            get => (LabelStyle)GetValue(HintLabelStyleProperty);
            set => SetValue(HintLabelStyleProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public ContainerType ContainerType
        {
            get => (ContainerType)GetValue(ContainerTypeProperty);
            set => SetValue(ContainerTypeProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }

        public Color UnfocusedColor
        {
            get => (Color)GetValue(UnfocusedColorProperty);
            set => SetValue(UnfocusedColorProperty, value);
        }

        private void PlaceView(View oldView, View newView, int column)
        {
            if (oldView != null)
                Children.Remove(oldView);
            if (newView != null)
            {
                SetColumn(newView, column);
                Children.Add(newView);
            }
        }

        private void AdoptStyle(LabelStyle oldStyle, LabelStyle newStyle)
        {
            if (oldStyle != null && oldStyle.Parent == this)
                oldStyle.Parent = null;
            if (newStyle != null)
                newStyle.Parent = this;
        }
    }
}
