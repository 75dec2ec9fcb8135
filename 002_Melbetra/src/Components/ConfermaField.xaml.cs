using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// One line of a trip summary: an icon, a small hint above the value and, when the value may
    /// be changed, an arrow. Tapping an editable field runs EditViaggioCommand with "0", the
    /// summary's edit of the "where" step.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfermaField : Grid
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(ConfermaField));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ConfermaField));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ConfermaField));
        public static readonly BindableProperty EditViaggioCommandProperty = BindableProperty.Create(nameof(EditViaggioCommand), typeof(ICommand), typeof(ConfermaField));
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(ConfermaField), false);

        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand EditViaggioCommand
        {
            get { return (ICommand)GetValue(EditViaggioCommandProperty); }
            set { SetValue(EditViaggioCommandProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public ConfermaField()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A field that is not editable ignores the tap, and so does a missing command or one
            // that cannot execute.
            if (IsEditable && EditViaggioCommand?.CanExecute("0") == true)
            {
                EditViaggioCommand.Execute("0");
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The icon and labels bind to this field's own properties, while the field itself
            // keeps the context of the form that hosts it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
