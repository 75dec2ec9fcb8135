using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The date and time of a trip summary, each with its icon and hint. Inline puts the time
    /// beside the date, otherwise it goes below. Tapping an editable field runs EditViaggioCommand
    /// with "1", the summary's edit of the "when" step, which for a rental goes on to its return.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfermaDateTimeField : Grid
    {
        public static readonly BindableProperty DateHintProperty = BindableProperty.Create(nameof(DateHint), typeof(string), typeof(ConfermaDateTimeField));
        public static readonly BindableProperty DateTextProperty = BindableProperty.Create(nameof(DateText), typeof(string), typeof(ConfermaDateTimeField));
        public static readonly BindableProperty TimeHintProperty = BindableProperty.Create(nameof(TimeHint), typeof(string), typeof(ConfermaDateTimeField));
        public static readonly BindableProperty TimeTextProperty = BindableProperty.Create(nameof(TimeText), typeof(string), typeof(ConfermaDateTimeField));
        public static readonly BindableProperty InlineProperty = BindableProperty.Create(nameof(Inline), typeof(bool), typeof(ConfermaDateTimeField), false, propertyChanged: OnInlineChanged);
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(ConfermaDateTimeField), false);
        public static readonly BindableProperty ReturnRentalProperty = BindableProperty.Create(nameof(ReturnRental), typeof(bool), typeof(ConfermaDateTimeField), false);
        public static readonly BindableProperty EditViaggioCommandProperty = BindableProperty.Create(nameof(EditViaggioCommand), typeof(ICommand), typeof(ConfermaDateTimeField));

        public string DateHint
        {
            get { return (string)GetValue(DateHintProperty); }
            set { SetValue(DateHintProperty, value); }
        }

        public string DateText
        {
            get { return (string)GetValue(DateTextProperty); }
            set { SetValue(DateTextProperty, value); }
        }

        public string TimeHint
        {
            get { return (string)GetValue(TimeHintProperty); }
            set { SetValue(TimeHintProperty, value); }
        }

        public string TimeText
        {
            get { return (string)GetValue(TimeTextProperty); }
            set { SetValue(TimeTextProperty, value); }
        }

        public bool Inline
        {
            get { return (bool)GetValue(InlineProperty); }
            set { SetValue(InlineProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool ReturnRental
        {
            get { return (bool)GetValue(ReturnRentalProperty); }
            set { SetValue(ReturnRentalProperty, value); }
        }

        public ICommand EditViaggioCommand
        {
            get { return (ICommand)GetValue(EditViaggioCommandProperty); }
            set { SetValue(EditViaggioCommandProperty, value); }
        }

        public ConfermaDateTimeField()
        {
            InitializeComponent();
        }

        static void OnInlineChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var field = (ConfermaDateTimeField)bindable;
            bool inline = (bool)newValue;
            // Inline: date in the first column, time in the second, one row. Otherwise each takes
            // both columns and the time moves to the second row.
            SetColumnSpan(field.dateBlock, inline ? 1 : 2);
            SetRow(field.timeBlock, inline ? 0 : 1);
            SetColumn(field.timeBlock, inline ? 1 : 0);
            SetColumnSpan(field.timeBlock, inline ? 1 : 2);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsEditable && EditViaggioCommand?.CanExecute("1") == true)
            {
                EditViaggioCommand.Execute("1");
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The blocks bind to this field's own properties, while the field itself keeps the
            // context of the form that hosts it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
