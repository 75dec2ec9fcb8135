using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The title bar of the pages that are left with a back arrow: the arrow runs IconTapCommand
    /// and the page title is shown in the middle.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTitleView : Grid
    {
        public static readonly BindableProperty IconTapCommandProperty = BindableProperty.Create(nameof(IconTapCommand), typeof(ICommand), typeof(CustomTitleView), null, propertyChanged: null);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomTitleView), null, propertyChanged: null);

        public CustomTitleView()
        {
            InitializeComponent();
        }

        public ICommand IconTapCommand
        {
            get { return (ICommand)GetValue(IconTapCommandProperty); }

            set { SetValue(IconTapCommandProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }

            set { SetValue(TitleProperty, value); }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A tap does nothing when no command is bound or the command cannot execute.
            if (IconTapCommand?.CanExecute(null) == true)
            {
                IconTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Children bind to this view, so the label's {Binding Title} reads the Title property
            // here rather than the page's binding context.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
