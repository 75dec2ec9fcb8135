/*
 * Page view marked with ViewFor for CartelloPageViewModel; its constructor only builds the
 * XAML-declared components.
 */
using Melbetra.ViewModels;
using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(CartelloPageViewModel))]
    public partial class CartelloPage : ViewPage
    {
        System.IDisposable token;


        public CartelloPage()
        {
            InitializeComponent();
        }
    }
}
