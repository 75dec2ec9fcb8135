#pragma warning disable 1591

namespace Melbetra.Components
{
    public partial class BaseBookingBottomForm : global::Xamarin.Forms.Grid
    {
        public string TitleFirstPart
        {
            get => (string)base.GetValue(TitleFirstPartProperty);
            set => base.SetValue(TitleFirstPartProperty, value);
        }
        public string TitleSecondPart
        {
            get => (string)base.GetValue(TitleSecondPartProperty);
            set => base.SetValue(TitleSecondPartProperty, value);
        }
        public bool ShowNext
        {
            get => (bool)base.GetValue(ShowNextProperty);
            set => base.SetValue(ShowNextProperty, value);
        }
        public System.Windows.Input.ICommand NextCommand
        {
            get => (System.Windows.Input.ICommand)base.GetValue(NextCommandProperty);
            set => base.SetValue(NextCommandProperty, value);
        }
        public System.Collections.Generic.Dictionary<string, string> IconColor
        {
            get => (System.Collections.Generic.Dictionary<string, string>)base.GetValue(IconColorProperty);
            set => base.SetValue(IconColorProperty, value);
        }
        
        public BaseBookingBottomForm()
        {
            // This builds the XAML tree, which includes the viewContainer element, so it must run
            // before ViewContainer is read or set.
            InitializeComponent();
        }
        
        /// <summary>
        /// The getter returns the container element itself, while the setter replaces only that
        /// element's Content, so reading the property does not give back the view that was
        /// assigned.
        /// </summary>
        public Xamarin.Forms.View ViewContainer
        {
            get => viewContainer;
            set => viewContainer.Content = value;
        }
        protected override void OnChildAdded(Xamarin.Forms.Element child)
        {
            base.OnChildAdded(child);
            // This overrides any context inherited from the page, so bindings in direct children
            // resolve against this control's properties.
            child.BindingContext = this;
        }
        protected override void OnChildRemoved(Xamarin.Forms.Element child, int i)
        {
            base.OnChildRemoved(child, i);
            // Clearing the context detaches a removed child's bindings from this control.
            child.BindingContext = null;
        }
        /// <summary>
        /// Each property is registered with TwoWay as its default binding mode, so values set by
        /// the control flow back to the bound source.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty TitleFirstPartProperty = Xamarin.Forms.BindableProperty.Create("TitleFirstPart", typeof(string), typeof(BaseBookingBottomForm), default(string), Xamarin.Forms.BindingMode.TwoWay);
        public static readonly Xamarin.Forms.BindableProperty IconColorProperty = Xamarin.Forms.BindableProperty.Create("IconColor", typeof(System.Collections.Generic.Dictionary<string, string>), typeof(BaseBookingBottomForm), default(System.Collections.Generic.Dictionary<string, string>), Xamarin.Forms.BindingMode.TwoWay);
        public static readonly Xamarin.Forms.BindableProperty TitleSecondPartProperty = Xamarin.Forms.BindableProperty.Create("TitleSecondPart", typeof(string), typeof(BaseBookingBottomForm), default(string), Xamarin.Forms.BindingMode.TwoWay);
        public static readonly Xamarin.Forms.BindableProperty ShowNextProperty = Xamarin.Forms.BindableProperty.Create("ShowNext", typeof(bool), typeof(BaseBookingBottomForm), null, Xamarin.Forms.BindingMode.TwoWay);
        public static readonly Xamarin.Forms.BindableProperty NextCommandProperty = Xamarin.Forms.BindableProperty.Create("NextCommand", typeof(System.Windows.Input.ICommand), typeof(BaseBookingBottomForm), default(System.Windows.Input.ICommand), Xamarin.Forms.BindingMode.TwoWay);
    }
}
#pragma warning restore 1591
