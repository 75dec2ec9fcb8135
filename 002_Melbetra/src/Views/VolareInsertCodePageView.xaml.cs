/*
 * Code-behind for a registration page, marked by ViewFor as the view for
 * VolareInsertCodePageViewModel.
 */
using Melbetra.ViewModels.Volare;

using Nostromo;

namespace Melbetra.Views;

[ViewFor(typeof(VolareInsertCodePageViewModel))]
public partial class VolareInsertCodePageView : BaseRegistrationPage
{
    public VolareInsertCodePageView()
    {
        // Builds the controls from the XAML markup, so they exist before anything uses them.
        this.InitializeComponent();
    }
}
