namespace Melbetra.Components
{
    using Xamarin.CommunityToolkit.ObjectModel;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Componente grafico della viw per la rappresentazione di un passeggero
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasseggeroCell : ViewCell
    {
        /// <summary>
        /// Crea una nuova istanza della classe <see cref="PasseggeroCell"/>.
        /// </summary>
        public PasseggeroCell()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passeggero rappresentato dalla cella.
        /// </summary>
        public Passeggeri ViewModel
        {
            // Null when the context is not a Passeggeri.
            get => this.BindingContext as Passeggeri;
            set => this.BindingContext = value;
        }

        /// <summary>
        /// Gestione evento modifica il BindingsContext
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // ViewModel has no field of its own, so a new BindingContext must be announced here,
            // or bindings to ViewModel keep showing the previous passenger.
            this.OnPropertyChanged(nameof(this.ViewModel));
        }
    }
}
