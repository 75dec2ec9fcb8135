/*
 * A list cell that exposes its binding context as a typed model and raises a change notice for
 * that property whenever the context is replaced.
 */
using Melbetra.Models;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MetodoDiPagamentoCell : Xamarin.Forms.ViewCell
{
	public MetodoDiPagamentoCell ()
	{
		InitializeComponent ();
	}
    public MetodoPagamentoModel ViewModel
    {
        // Returns null when the context is unset or holds another type.
        get { return BindingContext as MetodoPagamentoModel; }
        set { BindingContext = value; }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        OnPropertyChanged(nameof(ViewModel));
    }
}
