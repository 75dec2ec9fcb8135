using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The date picker shown over a page: a header with the year and the picked day, a month
    /// calendar, Annulla and OK, and a line with a link to call the company. The calendar's
    /// selection is BookingDate (two-way), so the page sees each pick at once; Annulla and OK only
    /// run their commands, and the page decides what to keep.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPickerView : Grid
    {
        public static readonly BindableProperty BookingDateProperty = BindableProperty.Create(nameof(BookingDate), typeof(DateTime), typeof(CalendarPickerView), default(DateTime), BindingMode.TwoWay);

        public static readonly BindableProperty CurrentCultureInfoProperty = BindableProperty.Create(nameof(CurrentCultureInfo), typeof(CultureInfo), typeof(CalendarPickerView));

        public static readonly BindableProperty HeaderViewYearTextProperty = BindableProperty.Create(nameof(HeaderViewYearText), typeof(string), typeof(CalendarPickerView));

        public static readonly BindableProperty HeaderViewDateTextProperty = BindableProperty.Create(nameof(HeaderViewDateText), typeof(string), typeof(CalendarPickerView));

        public static readonly BindableProperty EnableDatesInPastProperty = BindableProperty.Create(nameof(EnableDatesInPast), typeof(bool), typeof(CalendarPickerView), true);

        /// <summary>
        /// When it holds dates, only those days can be confirmed.
        /// </summary>
        public static readonly BindableProperty RestrictDatesProperty = BindableProperty.Create(nameof(RestrictDates), typeof(IEnumerable<DateTime>), typeof(CalendarPickerView));

        public static readonly BindableProperty OkButtonClickedCommandProperty = BindableProperty.Create(nameof(OkButtonClickedCommand), typeof(ICommand), typeof(CalendarPickerView));

        public static readonly BindableProperty AnnullaButtonClickedCommandProperty = BindableProperty.Create(nameof(AnnullaButtonClickedCommand), typeof(ICommand), typeof(CalendarPickerView));

        /// <summary>
        /// The call link is shown only when this command is set.
        /// </summary>
        public static readonly BindableProperty MakePhoneCallCommandProperty = BindableProperty.Create(nameof(MakePhoneCallCommand), typeof(ICommand), typeof(CalendarPickerView), propertyChanged: OnMakePhoneCallCommandChanged);

        public DateTime BookingDate
        {
            get => (DateTime)GetValue(BookingDateProperty);
            set => SetValue(BookingDateProperty, value);
        }

        public CultureInfo CurrentCultureInfo
        {
            get => (CultureInfo)GetValue(CurrentCultureInfoProperty);
            set => SetValue(CurrentCultureInfoProperty, value);
        }

        public string HeaderViewYearText
        {
            get => (string)GetValue(HeaderViewYearTextProperty);
            set => SetValue(HeaderViewYearTextProperty, value);
        }

        public string HeaderViewDateText
        {
            get => (string)GetValue(HeaderViewDateTextProperty);
            set => SetValue(HeaderViewDateTextProperty, value);
        }

        public bool EnableDatesInPast
        {
            get => (bool)GetValue(EnableDatesInPastProperty);
            set => SetValue(EnableDatesInPastProperty, value);
        }

        public IEnumerable<DateTime> RestrictDates
        {
            get => (IEnumerable<DateTime>)GetValue(RestrictDatesProperty);
            set => SetValue(RestrictDatesProperty, value);
        }

        public ICommand OkButtonClickedCommand
        {
            get => (ICommand)GetValue(OkButtonClickedCommandProperty);
            set => SetValue(OkButtonClickedCommandProperty, value);
        }

        public ICommand AnnullaButtonClickedCommand
        {
            get => (ICommand)GetValue(AnnullaButtonClickedCommandProperty);
            set => SetValue(AnnullaButtonClickedCommandProperty, value);
        }

        public ICommand MakePhoneCallCommand
        {
            get => (ICommand)GetValue(MakePhoneCallCommandProperty);
            set => SetValue(MakePhoneCallCommandProperty, value);
        }

        public CalendarPickerView()
        {
            InitializeComponent();
        }

        static void OnMakePhoneCallCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CalendarPickerView)bindable).infoLabel.IsVisible = newValue != null;
        }

        void AnnullaButton_Clicked(object sender, EventArgs e)
        {
            if (AnnullaButtonClickedCommand?.CanExecute(null) == true)
            {
                AnnullaButtonClickedCommand.Execute(null);
            }
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // With no day picked, or a day that RestrictDates does not hold, OK leaves the picker
            // open.
            if (!calendar.SelectedDate.HasValue)
            {
                return;
            }
            DateTime picked = calendar.SelectedDate.Value.Date;
            if (RestrictDates != null && RestrictDates.Any() && !RestrictDates.Any(d => d.Date == picked))
            {
                return;
            }
            if (OkButtonClickedCommand?.CanExecute(null) == true)
            {
                OkButtonClickedCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The calendar, header and buttons bind to this view's properties; the view keeps the
            // page's context for the bindings the page sets on it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
