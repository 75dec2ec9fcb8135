// Stand-in for Syncfusion's StepStyle<T> and its step-state types (assembly Syncfusion.SfProgressBar.XForms),
// written from this app's callers: the marker and line look of the steps in one status, kept in bindable properties.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum MarkerShapeType
    {
        /// <summary>
        /// The only shape this stub offers is Circle, unlike Syncfusion's MarkerShapeType, which
        /// also has Square.
        /// </summary>
        Circle
    }

    public enum MarkerContentType
    {
        /// <summary>
        /// The only marker content this stub offers is Cross, unlike Syncfusion's
        /// MarkerContentType, which also has others such as Tick and Dot.
        /// </summary>
        Cross
    }

    public sealed class NotStartedStepState
    {
    }

    public sealed class InProgressStepState
    {
    }

    public sealed class CompletedStepState
    {
    }

    public class StepStyle<T> : BindableObject
    {
        public static readonly BindableProperty MarkerShapeTypeProperty = BindableProperty.Create(
            nameof(MarkerShapeType), typeof(MarkerShapeType), typeof(StepStyle<T>), MarkerShapeType.Circle);

        public static readonly BindableProperty MarkerSizeProperty = BindableProperty.Create(
            nameof(MarkerSize), typeof(double), typeof(StepStyle<T>), 0d);

        public static readonly BindableProperty MarkerFillColorProperty = BindableProperty.Create(
            nameof(MarkerFillColor), typeof(Color), typeof(StepStyle<T>), Color.Default);

        public static readonly BindableProperty MarkerStrokeColorProperty = BindableProperty.Create(
            nameof(MarkerStrokeColor), typeof(Color), typeof(StepStyle<T>), Color.Default);

        public static readonly BindableProperty MarkerContentTypeProperty = BindableProperty.Create(
            nameof(MarkerContentType), typeof(MarkerContentType), typeof(StepStyle<T>), MarkerContentType.Cross);

        public static readonly BindableProperty MarkerContentSizeProperty = BindableProperty.Create(
            nameof(MarkerContentSize), typeof(double), typeof(StepStyle<T>), 0d);

        public static readonly BindableProperty MarkerContentFillColorProperty = BindableProperty.Create(
            nameof(MarkerContentFillColor), typeof(Color), typeof(StepStyle<T>), Color.Default);

        public static readonly BindableProperty ProgressLineColorProperty = BindableProperty.Create(
            nameof(ProgressLineColor), typeof(Color), typeof(StepStyle<T>), Color.Default);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(StepStyle<T>), 14d);

        public MarkerShapeType MarkerShapeType
        {
            get => (MarkerShapeType)GetValue(MarkerShapeTypeProperty);
            set => SetValue(MarkerShapeTypeProperty, value);
        }

        public double MarkerSize
        {
            get => (double)GetValue(MarkerSizeProperty);
            set => SetValue(MarkerSizeProperty, value);
        }

        public Color MarkerFillColor
        {
            get => (Color)GetValue(MarkerFillColorProperty);
            set => SetValue(MarkerFillColorProperty, value);
        }

        public Color MarkerStrokeColor
        {
            get => (Color)GetValue(MarkerStrokeColorProperty);
            set => SetValue(MarkerStrokeColorProperty, value);
        }

        public MarkerContentType MarkerContentType
        {
            get => (MarkerContentType)GetValue(MarkerContentTypeProperty);
            set => SetValue(MarkerContentTypeProperty, value);
        }

        public double MarkerContentSize
        {
            get => (double)GetValue(MarkerContentSizeProperty);
            set => SetValue(MarkerContentSizeProperty, value);
        }

        public Color MarkerContentFillColor
        {
            get => (Color)GetValue(MarkerContentFillColorProperty);
            set => SetValue(MarkerContentFillColorProperty, value);
        }

        public Color ProgressLineColor
        {
            get => (Color)GetValue(ProgressLineColorProperty);
            set => SetValue(ProgressLineColorProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
