/*
 * Shows a block of HTML text in a web view and exposes a command, both as bindable properties.
 * Setting ComunicazioneText runs a change callback that loads the text into the web view. Each
 * child added to this view gets the view itself as its binding context.
 */
using System.Windows.Input;
using Melbetra.Helpers;
using Xamarin.Forms;

namespace Melbetra.Components
{
    public partial class PopupComunicazioneViaggioView : ContentView
    {
        public static readonly BindableProperty ComunicazioneTextProperty = BindableProperty.Create(
    nameof(ComunicazioneText), typeof(string), typeof(PopupComunicazioneViaggioView), null, BindingMode.TwoWay,
    propertyChanged: comunicazioneChanged);

        public string ComunicazioneText
        {
            get { return (string)GetValue(ComunicazioneTextProperty); }
            set { SetValue(ComunicazioneTextProperty, value); }
        }

        public static readonly BindableProperty PresaVisioneCommandProperty = BindableProperty.Create(
            nameof(PresaVisioneCommand), typeof(ICommand), typeof(PopupComunicazioneViaggioView), null, BindingMode.TwoWay);

        public ICommand PresaVisioneCommand
        {
            get { return (ICommand)GetValue(PresaVisioneCommandProperty); }
            set { SetValue(PresaVisioneCommandProperty, value); }
        }

        public PopupComunicazioneViaggioView()
        {
            InitializeComponent();

        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Bindings inside the child then resolve against this view's properties instead of the
            // context it would otherwise inherit.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            // Clears the context set on add, so a removed child no longer binds to this view.
            child.BindingContext = null;
        }

        private static void comunicazioneChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PopupComunicazioneViaggioView custom)) return;

            var value = newValue?.ToString();

            // Null, empty or whitespace text is skipped, so the web view keeps whatever it showed
            // before.
            if (!string.IsNullOrWhiteSpace(value))
            {
                var view = new HtmlWebViewSource
                {
                    Html = value
                };
                custom.webviewcomunicazione.Source = view;
            }
        }
    }
}
