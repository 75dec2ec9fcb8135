// Stand-in for Xamarin.CommunityToolkit's Expander (assembly Xamarin.CommunityToolkit), written from this app's callers.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// A header with content below it that shows only while IsExpanded. Both are children of the
    /// expander, stacked top to bottom, so the header finds the expander among its ancestors.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
                propertyChanged: OnHeaderChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
                propertyChanged: OnContentChanged);

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
                propertyChanged: OnIsExpandedChanged);

        public Expander()
        {
            Spacing = 0;
        }

        /// <summary>Always shown, above the content.</summary>
        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>Shown below the header while IsExpanded.</summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            if (oldValue is View oldHeader)
                expander.Children.Remove(oldHeader);
            if (newValue is View newHeader)
                expander.Children.Insert(0, newHeader);
        }

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            if (oldValue is View oldContent)
                expander.Children.Remove(oldContent);
            expander.ShowContent();
        }

        static void OnIsExpandedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Expander)bindable).ShowContent();
        }

        // Puts the content below the header while expanded and takes it out while collapsed.
        void ShowContent()
        {
            var content = Content;
            if (content == null)
                return;
            if (IsExpanded && !Children.Contains(content))
                Children.Add(content);
            else if (!IsExpanded)
                Children.Remove(content);
        }
    }
}
