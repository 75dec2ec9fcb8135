using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The drop-down of the stops of a shared ride over the "where" step. A tapped row runs
    /// ItemTapped with the stop's name; OK and Annulla run OkButtonClicked and
    /// AnnullaButtonClicked, which the page binds to its commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarPoolingSuggestions : Grid
    {
        public static readonly BindableProperty TratteProperty =
            BindableProperty.Create(nameof(Tratte), typeof(IEnumerable<string>), typeof(CarPoolingSuggestions));

        public static readonly BindableProperty ItemTappedProperty =
            BindableProperty.Create(nameof(ItemTapped), typeof(ICommand), typeof(CarPoolingSuggestions));

        public static readonly BindableProperty OkButtonClickedProperty =
            BindableProperty.Create(nameof(OkButtonClicked), typeof(ICommand), typeof(CarPoolingSuggestions));

        public static readonly BindableProperty AnnullaButtonClickedProperty =
            BindableProperty.Create(nameof(AnnullaButtonClicked), typeof(ICommand), typeof(CarPoolingSuggestions));

        public IEnumerable<string> Tratte
        {
            get => (IEnumerable<string>)GetValue(TratteProperty);
            set => SetValue(TratteProperty, value);
        }

        public ICommand ItemTapped
        {
            get => (ICommand)GetValue(ItemTappedProperty);
            set => SetValue(ItemTappedProperty, value);
        }

        public ICommand OkButtonClicked
        {
            get => (ICommand)GetValue(OkButtonClickedProperty);
            set => SetValue(OkButtonClickedProperty, value);
        }

        public ICommand AnnullaButtonClicked
        {
            get => (ICommand)GetValue(AnnullaButtonClickedProperty);
            set => SetValue(AnnullaButtonClickedProperty, value);
        }

        public CarPoolingSuggestions()
        {
            InitializeComponent();
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The row stays selected, so the choice shows until OK or Annulla.
            if (ItemTapped?.CanExecute(e.Item) == true)
            {
                ItemTapped.Execute(e.Item);
            }
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            if (OkButtonClicked?.CanExecute(null) == true)
            {
                OkButtonClicked.Execute(null);
            }
        }

        void AnnullaButton_Clicked(object sender, EventArgs e)
        {
            if (AnnullaButtonClicked?.CanExecute(null) == true)
            {
                AnnullaButtonClicked.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The list and buttons bind to this view's properties; the view keeps the page's
            // context for the bindings set on it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
