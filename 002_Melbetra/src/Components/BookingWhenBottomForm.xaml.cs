using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The bottom form of the booking's "when" step: the day (focusing it runs
    /// CalendarEntryFocusedCommand, which opens the page's calendar), the hour, picked here and
    /// written back through TextHour, and a line with a link to call the company. For a tour the
    /// hour field is headed by TourHourText instead of TimeLabelText.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingWhenBottomForm : BaseBookingBottomForm
    {
        public static readonly BindableProperty IsTourProperty = BindableProperty.Create(nameof(IsTour), typeof(bool), typeof(BookingWhenBottomForm), false);
        public bool IsTour
        {
            get => (bool)GetValue(IsTourProperty);
            set => SetValue(IsTourProperty, value);
        }

        public static readonly BindableProperty TextCalendarProperty = BindableProperty.Create(nameof(TextCalendar), typeof(string), typeof(BookingWhenBottomForm));
        public string TextCalendar
        {
            get => (string)GetValue(TextCalendarProperty);
            set => SetValue(TextCalendarProperty, value);
        }

        public static readonly BindableProperty TextHourProperty = BindableProperty.Create(nameof(TextHour), typeof(TimeSpan), typeof(BookingWhenBottomForm), default(TimeSpan), BindingMode.TwoWay);
        public TimeSpan TextHour
        {
            get => (TimeSpan)GetValue(TextHourProperty);
            set => SetValue(TextHourProperty, value);
        }

        public static readonly BindableProperty TimeLabelTextProperty = BindableProperty.Create(nameof(TimeLabelText), typeof(string), typeof(BookingWhenBottomForm));
        public string TimeLabelText
        {
            get => (string)GetValue(TimeLabelTextProperty);
            set => SetValue(TimeLabelTextProperty, value);
        }

        public static readonly BindableProperty TourHourTextProperty = BindableProperty.Create(nameof(TourHourText), typeof(string), typeof(BookingWhenBottomForm));
        public string TourHourText
        {
            get => (string)GetValue(TourHourTextProperty);
            set => SetValue(TourHourTextProperty, value);
        }

        public static readonly BindableProperty CalendarEntryFocusedCommandProperty = BindableProperty.Create(nameof(CalendarEntryFocusedCommand), typeof(ICommand), typeof(BookingWhenBottomForm));
        public ICommand CalendarEntryFocusedCommand
        {
            get => (ICommand)GetValue(CalendarEntryFocusedCommandProperty);
            set => SetValue(CalendarEntryFocusedCommandProperty, value);
        }

        public static readonly BindableProperty MakePhoneCallCommandProperty = BindableProperty.Create(nameof(MakePhoneCallCommand), typeof(ICommand), typeof(BookingWhenBottomForm));
        public ICommand MakePhoneCallCommand
        {
            get => (ICommand)GetValue(MakePhoneCallCommandProperty);
            set => SetValue(MakePhoneCallCommandProperty, value);
        }

        public BookingWhenBottomForm()
        {
            InitializeComponent();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The fields bind to this form's own properties instead of an inherited context.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }

        void CalendarEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The day is not typed: the field drops the focus, so the keyboard stays closed, and
            // the command opens the calendar.
            ((Entry)sender).Unfocus();
            if (CalendarEntryFocusedCommand?.CanExecute(null) == true)
            {
                CalendarEntryFocusedCommand.Execute(null);
            }
        }
    }
}
