/*
 * Shows a trip confirmation summary as a Xamarin.Forms StackLayout. It covers departure, arrival,
 * disposition, distance, time, date and hour, and exposes commands for editing each section. The
 * host page sets the bindable properties. The three mode flags are set once in the constructor
 * from the trip stored by the persistence service, which is resolved from Container.Default. Every
 * child added to the layout gets this control as its binding context, so XAML children bind
 * directly to its properties and flags.
 */
using Melbetra.Interfaces;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfermaTransDispoForm : StackLayout
    {
        /// <summary>
        /// Every bindable property here follows one pattern: a static registration, one-way by
        /// default with a null default, plus a CLR wrapper that only calls GetValue/SetValue.
        /// Bindings set values without going through the wrapper, so any reaction to a change
        /// belongs in a property-changed callback, not in the setter.
        /// </summary>
        public static readonly BindableProperty PartenzaProperty = BindableProperty.Create(propertyName: "Partenza", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Partenza
        {
            get => (string)GetValue(PartenzaProperty);
            set => SetValue(PartenzaProperty, value);
        }

        public static readonly BindableProperty ArrivoProperty = BindableProperty.Create(propertyName: "Arrivo", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Arrivo
        {
            get => (string)GetValue(ArrivoProperty);
            set => SetValue(ArrivoProperty, value);
        }

        public static readonly BindableProperty DisposizioneProperty = BindableProperty.Create(propertyName: "Disposizione", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Disposizione
        {
            get => (string)GetValue(DisposizioneProperty);
            set => SetValue(DisposizioneProperty, value);
        }        

        public static readonly BindableProperty DistanzaProperty = BindableProperty.Create(propertyName: "Distanza", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Distanza
        {
            get => (string)GetValue(DistanzaProperty);
            set => SetValue(DistanzaProperty, value);
        }

        public static readonly BindableProperty TempoProperty = BindableProperty.Create(propertyName: "Tempo", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Tempo
        {
            get => (string)GetValue(TempoProperty);
            set => SetValue(TempoProperty, value);
        }

        /// <summary>
        /// This bound mode is separate from the IsDispo, IsTransfer and IsCarPooling flags.
        /// Changing it after construction does not recompute them; they come from the stored trip
        /// in the constructor.
        /// </summary>
        public static readonly BindableProperty BookingModeProperty = BindableProperty.Create(propertyName: "BookingMode", returnType: typeof(BookingMode), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public BookingMode BookingMode
        {
            get => (BookingMode)GetValue(BookingModeProperty);
            set => SetValue(BookingModeProperty, value);
        }

        public static readonly BindableProperty DataProperty = BindableProperty.Create(propertyName: "Data", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Data
        {
            get => (string)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly BindableProperty OraProperty = BindableProperty.Create(propertyName: "Ora", returnType: typeof(string), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public string Ora
        {
            get => (string)GetValue(OraProperty);
            set => SetValue(OraProperty, value);
        }

        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(propertyName: "IsEditable", returnType: typeof(bool), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        /// <summary>
        /// The four edit commands are only stored here; the control never executes them itself.
        /// Children bind to them through the binding context assigned in OnChildAdded, so a null
        /// command simply leaves the related edit action without a handler.
        /// </summary>
        public static readonly BindableProperty PartenzaEditCommandProperty = BindableProperty.Create(propertyName: "PartenzaEditCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public System.Windows.Input.ICommand PartenzaEditCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(PartenzaEditCommandProperty);
            set => SetValue(PartenzaEditCommandProperty, value);
        }

        public static readonly BindableProperty ArrivoEditCommandProperty = BindableProperty.Create(propertyName: "ArrivoEditCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public System.Windows.Input.ICommand ArrivoEditCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ArrivoEditCommandProperty);
            set => SetValue(ArrivoEditCommandProperty, value);
        }

        public static readonly BindableProperty DisposizioneEditCommandProperty = BindableProperty.Create(propertyName: "DisposizioneEditCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public System.Windows.Input.ICommand DisposizioneEditCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DisposizioneEditCommandProperty);
            set => SetValue(DisposizioneEditCommandProperty, value);
        }

        public static readonly BindableProperty DataOraEditCommandProperty = BindableProperty.Create(propertyName: "DataOraEditCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ConfermaTransDispoForm), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public System.Windows.Input.ICommand DataOraEditCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DataOraEditCommandProperty);
            set => SetValue(DataOraEditCommandProperty, value);
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification. Bindings read them once when
        /// evaluated, so they must hold their final values before InitializeComponent creates and
        /// binds the children.
        /// </summary>
        public bool IsDispo { get; set; }
        public bool IsTransfer { get; set; }
        public bool IsCarPooling { get; set; }

        public ConfermaTransDispoForm()
		{
            // Resolved and read on every construction, so each new form reflects whatever trip is
            // stored at that moment.
            var viaggioPersistence = (Interfaces.IViaggioPersistence)Container.Default.Resolve(typeof(Interfaces.IViaggioPersistence));
            ViaggiModel viaggio = viaggioPersistence.GetStoredViaggio();
            // Exactly one flag becomes true for the three handled modes. For example,
            // BookingMode.Transfer gives IsTransfer true and the other two false. Any other mode
            // matches no case, leaving all three flags at their default of false.
            switch (viaggio.BookingMode)
            {
                case BookingMode.CarPooling:
                    IsDispo = false;
                    IsTransfer = false;
                    IsCarPooling = true;
                    break;
                case BookingMode.Transfer:
                    IsDispo = false;
                    IsTransfer = true;
                    IsCarPooling = false;
                    break;
                case BookingMode.Disposizione:
                    IsDispo = true;
                    IsTransfer = false;
                    IsCarPooling = false;
                    break;
            }
            // Runs after the flags are set, because the XAML children are added (and bound via
            // OnChildAdded) during this call and would otherwise see all flags false.
            InitializeComponent();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            // Overrides any context the child would inherit from the page. As a result, bindings
            // inside the child resolve against this control's properties, not the page's view
            // model. The host page must therefore bind its data onto the control itself.
            child.BindingContext = this;
        }
        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);

            // Clears the context so a removed child stops resolving bindings against this control
            // and no longer keeps a reference to it through its context.
            child.BindingContext = null;
        }
    }
}
