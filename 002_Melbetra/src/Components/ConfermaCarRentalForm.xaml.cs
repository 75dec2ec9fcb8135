/*
 * A StackLayout compiled from XAML that exposes the strings Partenza, Arrivo, DataPartenza,
 * OraPartenza, DataArrivo and OraArrivo, plus EditCommand, as bindable properties that a page can
 * set or bind. Each child added to the layout gets the control itself as its binding context. The
 * XAML inside therefore binds to these properties, while the control keeps its inherited context
 * for bindings set on it from outside.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfermaCarRentalForm : StackLayout
	{
        /// <summary>
        /// No default value or binding mode is passed, so each property starts as null and binds
        /// one-way unless a binding says otherwise.
        /// </summary>
        public static readonly BindableProperty PartenzaProperty = BindableProperty.Create(nameof(Partenza), typeof(string), typeof(ConfermaCarRentalForm));
        public static readonly BindableProperty ArrivoProperty = BindableProperty.Create(nameof(Arrivo), typeof(string), typeof(ConfermaCarRentalForm));
        /// <summary>
        /// Stays null until a command is set or bound, so the XAML has nothing to invoke until
        /// then.
        /// </summary>
        public static readonly BindableProperty EditCommandProperty = BindableProperty.Create(nameof(EditCommand), typeof(ICommand), typeof(ConfermaCarRentalForm));
        public string Partenza
        {
            get { return (string)GetValue(PartenzaProperty); }
            set { SetValue(PartenzaProperty, value); }
        }

        public string Arrivo
        {
            get { return (string)GetValue(ArrivoProperty); }
            set { SetValue(ArrivoProperty, value); }
        }

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }

        public static readonly BindableProperty DataPartenzaProperty = BindableProperty.Create(nameof(DataPartenza), typeof(string), typeof(ConfermaCarRentalForm));
        public static readonly BindableProperty OraPartenzaProperty = BindableProperty.Create(nameof(OraPartenza), typeof(string), typeof(ConfermaCarRentalForm));

        public static readonly BindableProperty DataArrivoProperty = BindableProperty.Create(nameof(DataArrivo), typeof(string), typeof(ConfermaCarRentalForm));
        public static readonly BindableProperty OraArrivoProperty = BindableProperty.Create(nameof(OraArrivo), typeof(string), typeof(ConfermaCarRentalForm));

        public string DataPartenza
        {
            get { return (string)GetValue(DataPartenzaProperty); }
            set { SetValue(DataPartenzaProperty, value); }
        }
        public string OraPartenza
        {
            get { return (string)GetValue(OraPartenzaProperty); }
            set { SetValue(OraPartenzaProperty, value); }
        }

        public string DataArrivo
        {
            get { return (string)GetValue(DataArrivoProperty); }
            set { SetValue(DataArrivoProperty, value); }
        }
        public string OraArrivo
        {
            get { return (string)GetValue(OraArrivoProperty); }
            set { SetValue(OraArrivoProperty, value); }
        }

        public ConfermaCarRentalForm ()
		{
			// Children created here are added through the layout, so each passes through
			// OnChildAdded and receives this control as its context.
			InitializeComponent ();
		}

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // An explicit context overrides the one a child would inherit from this layout, which
            // is the page's context.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            // Clearing it keeps a removed child from still resolving bindings against this
            // control.
            child.BindingContext = null;
        }
	}
}
