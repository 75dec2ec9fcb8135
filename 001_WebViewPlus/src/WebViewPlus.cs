using Xamarin.Forms;

namespace WebViewPlus
{
	/// <summary>
	/// WebViewPlus is a subclass of https://developer.xamarin.com/api/type/Xamarin.Forms.WebView/ for Xamarin.Forms. 
	/// </summary>
	public class WebViewPlus : WebView
	{
		/// <summary>
		/// Empty constructor keeps the base WebView setup unchanged.
		/// </summary>
		public WebViewPlus()
		{
		}
	}
}
