/*
 * Taps on the back arrow and on the plus are forwarded to commands bound from the page. Each
 * handler checks CanExecute with a null parameter before Execute. Children get the bar itself as
 * binding context, so their bindings read its properties.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The title bar of the refuelling list: the back arrow runs IconTapCommand, the plus on the
    /// right runs NuovoRifornimentoCommand, which opens a new refuelling.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RifornimentiTitleView : Grid
    {
        /// <summary>
        /// No default value is given, so the arrow stays inert until the page binds a command.
        /// </summary>
        public static readonly BindableProperty IconTapCommandProperty =
            BindableProperty.Create(nameof(IconTapCommand), typeof(ICommand), typeof(RifornimentiTitleView));

        public static readonly BindableProperty NuovoRifornimentoCommandProperty =
            BindableProperty.Create(nameof(NuovoRifornimentoCommand), typeof(ICommand), typeof(RifornimentiTitleView));

        public RifornimentiTitleView()
        {
            InitializeComponent();
        }

        public ICommand IconTapCommand
        {
            set => SetValue(IconTapCommandProperty, value);
            get => (ICommand)GetValue(IconTapCommandProperty);
        }

        public ICommand NuovoRifornimentoCommand
        {
            set => SetValue(NuovoRifornimentoCommandProperty, value);
            get => (ICommand)GetValue(NuovoRifornimentoCommandProperty);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A null command, or one whose CanExecute is false, means the tap is ignored.
            if (IconTapCommand?.CanExecute(null) ?? false)
            {
                IconTapCommand.Execute(null);
            }
        }

        /// <summary>
        /// This uses the same guard as the back arrow: with no bound command, or one that cannot
        /// execute, the plus does nothing.
        /// </summary>
        void NuovoRifornimento_Tapped(object sender, EventArgs e)
        {
            if (NuovoRifornimentoCommand?.CanExecute(null) ?? false)
            {
                NuovoRifornimentoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Children bind to this bar's own properties, while the bar itself keeps the page's
        /// context for the command bindings set on it.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            child.BindingContext = this;
        }

        /// <summary>
        /// Clearing the context detaches a removed child from this bar, so it stops reading the
        /// bar's properties.
        /// </summary>
        protected override void OnChildRemoved(Element child, int index)
        {
            base.OnChildRemoved(child, index);
            child.BindingContext = null;
        }
    }
}
