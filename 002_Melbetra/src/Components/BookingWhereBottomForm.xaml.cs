/*
 * Shows a bottom form with two entries whose behavior comes from two bindable DataEntry values.
 * Each child view added to the form gets the form itself as binding context, so its bindings
 * resolve against FirstEntry and SecondEntry. The entry event handlers forward focus, text and
 * unfocus events to the commands on the matching DataEntry, and skip any command that is null.
 */
using Melbetra.Models;
using Xamarin.Forms;
using System.Reactive;
using System;

namespace Melbetra.Components
{
    public partial class BookingWhereBottomForm : BaseBookingBottomForm
    {
        /// <summary>
        /// No default value is given, so this stays null until set; the handlers below read it
        /// without a null check and expect it to be set before any entry event fires.
        /// </summary>
        public static readonly BindableProperty FirstEntryProperty = BindableProperty.Create(nameof(FirstEntry), typeof(DataEntry), typeof(BookingWhereBottomForm));
        public DataEntry FirstEntry
        {
            get => (DataEntry)GetValue(FirstEntryProperty);
            set => SetValue(FirstEntryProperty, value);
        }

        public static readonly BindableProperty SecondEntryProperty = BindableProperty.Create(nameof(SecondEntry), typeof(DataEntry), typeof(BookingWhereBottomForm));
        public DataEntry SecondEntry
        {
            get => (DataEntry)GetValue(SecondEntryProperty);
            set => SetValue(SecondEntryProperty, value);
        }

        public BookingWhereBottomForm()
        {
            InitializeComponent();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Overrides any inherited context so that child bindings read this form's properties.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child,int i)
        {
            base.OnChildRemoved(child, i);
            // Clears the context so a detached child no longer binds to this form.
            child.BindingContext = null;
        }

        void FirstEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e) 
        {
            if (FirstEntry.FocusedCmd != null)
            {
                // When OpenChoices is set, the entry drops focus at once and the focus command
                // still runs afterwards.
                if (FirstEntry.OpenChoices)
                {
                    ((Entry)sender).Unfocus();
                }
                FirstEntry.FocusedCmd.Execute(Unit.Default);
            }
        }

        void FirstEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e) 
        {
            if (FirstEntry.TextChangedCmd != null)
            {
                // Passes the new text value rather than the old one.
                FirstEntry.TextChangedCmd.Execute(e.NewTextValue);
            }
        }

        void FirstEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e) 
        {
            if (FirstEntry.UnfocusedCmd != null)
            {
                FirstEntry.UnfocusedCmd.Execute(Unit.Default);
            }
        }

        /// <summary>
        /// Mirrors the FirstEntry handlers, reading SecondEntry instead.
        /// </summary>
        void SecondEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e) 
        {
            if (SecondEntry.FocusedCmd != null)
            {
                if (SecondEntry.OpenChoices)
                {
                    ((Entry)sender).Unfocus();
                }
                SecondEntry.FocusedCmd.Execute(Unit.Default);
            }
        }

        void SecondEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e) 
        {
            if (SecondEntry.TextChangedCmd != null)
            {
                SecondEntry.TextChangedCmd.Execute(e.NewTextValue);
            }
        }

        void SecondEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e) 
        {
            if (SecondEntry.UnfocusedCmd != null)
            {
                SecondEntry.UnfocusedCmd.Execute(Unit.Default);
            }
        }
    }
}
