// Stand-in for Syncfusion's SfButton (assembly Syncfusion.Buttons.XForms), written from this app's callers.
// A Xamarin.Forms Button that can also hold a view as its content (an icon instead of text).
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    [ContentProperty(nameof(Content))]
    public class SfButton : Button
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(SfButton), null, propertyChanged: OnContentChanged);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>A tap on the phone: fires Clicked and runs Command, as Button does, when the button is enabled.</summary>
        public void RaiseClicked()
        {
            if (IsEnabled)
                SendClicked();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SfButton)bindable;
            if (oldValue is View oldView)
                oldView.Parent = null;
            if (newValue is View newView)
            {
                newView.Parent = button;
                SetInheritedBindingContext(newView, button.BindingContext);
            }
        }
    }
}
