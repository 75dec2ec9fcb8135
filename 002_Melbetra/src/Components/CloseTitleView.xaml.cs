/*
 * A Grid-based title bar whose child elements bind to its own Title and IconTapCommand properties,
 * since each added child gets this view as its binding context; tapping the icon runs the command
 * only when the command allows it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseTitleView : Grid
    {
        public static readonly BindableProperty IconTapCommandProperty = BindableProperty.Create(nameof(IconTapCommand), typeof(ICommand), typeof(BookingMapPageTitleView), null, propertyChanged: null);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BookingMapPageTitleView), null, propertyChanged: null);
        public CloseTitleView()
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
            // A null command, or one whose CanExecute(null) returns false, makes the tap do
            // nothing.
            if (IconTapCommand?.CanExecute(null) == true)
            {
                IconTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // This lets the child's bindings resolve against Title and IconTapCommand.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            // Cleared so a removed child no longer binds to this view.
            child.BindingContext = null;
        }
    }
}
