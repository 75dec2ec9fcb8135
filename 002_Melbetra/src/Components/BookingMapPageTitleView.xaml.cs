/*
 * A Grid-based title bar for a booking map page that exposes a passenger label text, two tap
 * commands and an icon colour map as bindable properties. Tap handlers wired in the markup forward
 * to those commands. Every child added to the grid gets the view itself as its binding context, so
 * children can bind straight to these properties. Removed children have that context cleared.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melbetra.Components
{
    public partial class BookingMapPageTitleView : Grid
    {
        /// <summary>
        /// Defaults to an empty string and binds two-way, so a page can both supply and read back
        /// the passenger text.
        /// </summary>
        public static readonly BindableProperty PasseggeroTextProperty =
            BindableProperty.Create(
            nameof(PasseggeroText),
            typeof(string),
            typeof(BookingMapPageTitleView),
            "",
            BindingMode.TwoWay);

        public static readonly BindableProperty IconTapCommandProperty =
            BindableProperty.Create(
            nameof(IconTapCommand),
            typeof(ICommand),
            typeof(BookingMapPageTitleView),
            null,
            BindingMode.TwoWay);

        public static readonly BindableProperty PasseggeroTapCommandProperty =
            BindableProperty.Create(
            nameof(PasseggeroTapCommand),
            typeof(ICommand),
            typeof(BookingMapPageTitleView),
            null,
            BindingMode.TwoWay);

        /// <summary>
        /// Holds a string-to-string map that children can reach through their binding context,
        /// which is this view.
        /// </summary>
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(
            nameof(IconColor),
            typeof(Dictionary<string, string>),
            typeof(BookingMapPageTitleView),
            null,
            BindingMode.TwoWay);

        public string PasseggeroText
        {
            get => (string)GetValue(PasseggeroTextProperty);
            // The label is written here only when code assigns the property; values set by a
            // binding go through SetValue and skip this setter.
            set
            {
                lblPasseggero.Text = value;
                SetValue(PasseggeroTextProperty, value);
            }
        }

        public ICommand IconTapCommand
        {
            get => (ICommand)GetValue(IconTapCommandProperty);
            set => SetValue(IconTapCommandProperty, value);
        }

        public ICommand PasseggeroTapCommand
        {
            get => (ICommand)GetValue(PasseggeroTapCommandProperty);
            set => SetValue(PasseggeroTapCommandProperty, value);
        }

        public Dictionary<string, string> IconColor
        {
            get => (Dictionary<string, string>)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public BookingMapPageTitleView()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Runs the command only when it is set and CanExecute returns true; otherwise the tap
            // does nothing. The parameter is always null.
            if (IconTapCommand?.CanExecute(null) == true)
                IconTapCommand.Execute(null);
        }

        void Passeggero_Tapped(System.Object sender, System.EventArgs e)
        {
            if (PasseggeroTapCommand?.CanExecute(null) == true)
                PasseggeroTapCommand.Execute(null);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Makes each child resolve its bindings against this view instead of an inherited page
            // context.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);
            // Detaches the removed child so it no longer binds to this view.
            child.BindingContext = null;
        }
    }
}
