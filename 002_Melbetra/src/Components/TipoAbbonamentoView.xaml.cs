using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// A subscription plan box: the plan's name, filled and marked with a tick when it is the
    /// company's plan. A paid plan that is not the current one shows an arrow, and a tap on the box
    /// runs ViewTapCommand.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipoAbbonamentoView : Grid
    {
        public static readonly BindableProperty AbbonamentoTypeTextProperty = BindableProperty.Create(nameof(AbbonamentoTypeText), typeof(string), typeof(TipoAbbonamentoView));

        public static readonly BindableProperty IsFreeProperty = BindableProperty.Create(nameof(IsFree), typeof(bool), typeof(TipoAbbonamentoView), false);

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TipoAbbonamentoView), false);

        public static readonly BindableProperty ViewTapCommandProperty = BindableProperty.Create(nameof(ViewTapCommand), typeof(ICommand), typeof(TipoAbbonamentoView));

        public string AbbonamentoTypeText
        {
            get => (string)GetValue(AbbonamentoTypeTextProperty);
            set => SetValue(AbbonamentoTypeTextProperty, value);
        }

        public bool IsFree
        {
            get => (bool)GetValue(IsFreeProperty);
            set => SetValue(IsFreeProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ICommand ViewTapCommand
        {
            get => (ICommand)GetValue(ViewTapCommandProperty);
            set => SetValue(ViewTapCommandProperty, value);
        }

        public TipoAbbonamentoView()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // With no command bound (the free plan has none) the tap does nothing.
            if (ViewTapCommand?.CanExecute(null) == true)
            {
                ViewTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The box binds to this view's properties; the view keeps the page's context for the
            // bindings set on it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
