// Stand-in for Syncfusion's SfStepProgressBar, StepView, StepStatus and StepTappedEventArgs (assembly
// Syncfusion.SfProgressBar.XForms), written from this app's callers.
// A StackLayout of StepViews, each with its text and status, plus the marker style of each status; a tap on one of
// its steps raises StepTapped.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>In the same order as the app's own CambiaStatusPageViewModel.StepStatus, so a cast between them keeps the value.</summary>
    public enum StepStatus
    {
        NotStarted,
        InProgress,
        Completed
    }

    public class StepTappedEventArgs : EventArgs
    {
    }

    public class StepView : View
    {
        public static readonly BindableProperty PrimaryTextProperty = BindableProperty.Create(
            nameof(PrimaryText), typeof(string), typeof(StepView), null);

        public static readonly BindableProperty StatusProperty = BindableProperty.Create(
            nameof(Status), typeof(StepStatus), typeof(StepView), StepStatus.NotStarted);

        public string PrimaryText
        {
            get => (string)GetValue(PrimaryTextProperty);
            set => SetValue(PrimaryTextProperty, value);
        }

        public StepStatus Status
        {
            get => (StepStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }
    }

    public class SfStepProgressBar : StackLayout
    {
        public static readonly BindableProperty ProgressAnimationDurationProperty = BindableProperty.Create(
            nameof(ProgressAnimationDuration), typeof(double), typeof(SfStepProgressBar), 0d);

        public static readonly BindableProperty NotStartedStepStyleProperty = BindableProperty.Create(
            nameof(NotStartedStepStyle), typeof(StepStyle<NotStartedStepState>), typeof(SfStepProgressBar), null);

        public static readonly BindableProperty InProgressStepStyleProperty = BindableProperty.Create(
            nameof(InProgressStepStyle), typeof(StepStyle<InProgressStepState>), typeof(SfStepProgressBar), null);

        public static readonly BindableProperty CompletedStepStyleProperty = BindableProperty.Create(
            nameof(CompletedStepStyle), typeof(StepStyle<CompletedStepState>), typeof(SfStepProgressBar), null);

        public double ProgressAnimationDuration
        {
            get => (double)GetValue(ProgressAnimationDurationProperty);
            set => SetValue(ProgressAnimationDurationProperty, value);
        }

        public StepStyle<NotStartedStepState> NotStartedStepStyle
        {
            get => (StepStyle<NotStartedStepState>)GetValue(NotStartedStepStyleProperty);
            set => SetValue(NotStartedStepStyleProperty, value);
        }

        public StepStyle<InProgressStepState> InProgressStepStyle
        {
            get => (StepStyle<InProgressStepState>)GetValue(InProgressStepStyleProperty);
            set => SetValue(InProgressStepStyleProperty, value);
        }

        public StepStyle<CompletedStepState> CompletedStepStyle
        {
            get => (StepStyle<CompletedStepState>)GetValue(CompletedStepStyleProperty);
            set => SetValue(CompletedStepStyleProperty, value);
        }

        public event EventHandler<StepTappedEventArgs> StepTapped;

        /// <summary>The user taps one of this bar's steps: raises StepTapped.</summary>
        public void RaiseStepTapped(StepView step)
        {
            if (step == null || !Children.Contains(step))
                throw new ArgumentException("The tapped step is not one of this progress bar's steps.", nameof(step));
            StepTapped?.Invoke(this, new StepTappedEventArgs());
        }
    }
}
