/*
 * Page code-behind tagged by ViewFor with MilleMigliaUpdateCodePageViewModel; its constructor only
 * loads the XAML-defined layout.
 */
using Melbetra.ViewModels;

using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(MilleMigliaUpdateCodePageViewModel))]
    public partial class MilleMigliaUpdateCodePageView : ViewPage
    {
        public MilleMigliaUpdateCodePageView()
        {
            InitializeComponent();
        }
    }
}
