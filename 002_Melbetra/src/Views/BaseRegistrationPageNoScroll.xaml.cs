/*
 * Code-behind for a XAML page whose named container element hosts a view supplied by callers.
 */
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseRegistrationPageNoScroll : ViewPage
	{
		public BaseRegistrationPageNoScroll()
		{
			InitializeComponent();	            
        }

		/// <summary>
		/// Reading returns the container element itself, while assigning replaces only that
		/// container's Content.
		/// </summary>
		public Xamarin.Forms.View ViewContainer
        {
			get => viewContainer;

			set => viewContainer.Content = value;
		}
    }
}
