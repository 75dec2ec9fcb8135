/*
 * Exposes the box's logo, text lines, selection and two commands as bindable properties for the
 * page to bind. Taps on the info and activate icons are relayed to those commands. Every child
 * added to the grid takes the control itself as its context, while the control keeps the page's.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// An add-on box: its logo and two lines of description, an info icon that runs
    /// AskInformationsCommand, and either a tick when the add-on is active (IsSelected) or a plus
    /// that runs IconActivateTapCommand.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOnView : Grid
    {
        public static readonly BindableProperty AddOnImageSourceProperty = BindableProperty.Create(nameof(AddOnImageSource), typeof(ImageSource), typeof(AddOnView));

        public static readonly BindableProperty FirstLineInformationProperty = BindableProperty.Create(nameof(FirstLineInformation), typeof(string), typeof(AddOnView));

        public static readonly BindableProperty SecondLineInformationProperty = BindableProperty.Create(nameof(SecondLineInformation), typeof(string), typeof(AddOnView));

        public static readonly BindableProperty AskInformationsCommandProperty = BindableProperty.Create(nameof(AskInformationsCommand), typeof(ICommand), typeof(AddOnView));

        public static readonly BindableProperty IconActivateTapCommandProperty = BindableProperty.Create(nameof(IconActivateTapCommand), typeof(ICommand), typeof(AddOnView));

        /// <summary>
        /// The default is false, so a new box shows the plus until the page binds it.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(AddOnView), false);

        public ImageSource AddOnImageSource
        {
            get => (ImageSource)GetValue(AddOnImageSourceProperty);
            set => SetValue(AddOnImageSourceProperty, value);
        }

        public string FirstLineInformation
        {
            get => (string)GetValue(FirstLineInformationProperty);
            set => SetValue(FirstLineInformationProperty, value);
        }

        public string SecondLineInformation
        {
            get => (string)GetValue(SecondLineInformationProperty);
            set => SetValue(SecondLineInformationProperty, value);
        }

        public ICommand AskInformationsCommand
        {
            get => (ICommand)GetValue(AskInformationsCommandProperty);
            set => SetValue(AskInformationsCommandProperty, value);
        }

        public ICommand IconActivateTapCommand
        {
            get => (ICommand)GetValue(IconActivateTapCommandProperty);
            set => SetValue(IconActivateTapCommandProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// InitializeComponent adds the XAML children, and each one passes through OnChildAdded and
        /// takes this view as its context.
        /// </summary>
        public AddOnView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tap is dropped when no command is bound or CanExecute returns false. The command
        /// always gets a null parameter.
        /// </summary>
        void Info_Tapped(object sender, EventArgs e)
        {
            if (AskInformationsCommand?.CanExecute(null) == true)
            {
                AskInformationsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same rule as the info tap: the tap does nothing unless a bound command allows it.
        /// </summary>
        void Activate_Tapped(object sender, EventArgs e)
        {
            if (IconActivateTapCommand?.CanExecute(null) == true)
            {
                IconActivateTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The box binds to this view's properties; the view keeps the page's context for the
            // bindings set on it.
            child.BindingContext = this;
        }

        /// <summary>
        /// This undoes the context set in OnChildAdded, so a removed child no longer reads this
        /// view's properties.
        /// </summary>
        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
