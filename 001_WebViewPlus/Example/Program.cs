// The example of WebViewPlus: a page holding a WebViewPlus with an address, shown on the phone
// stand-in, which prints the page and the address its web view loads.
using System;
using Xamarin.Forms;

namespace WebViewPlus.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "https://example.com/";
            using var phone = Phone.Phone.Start(() => new Application
            {
                MainPage = new ContentPage
                {
                    Title = "WebViewPlus",
                    Content = new WebViewPlus { Source = address },
                },
            });
            phone.MainThread.WaitIdle(TimeSpan.FromSeconds(10));
            Console.WriteLine(phone.Run(() => Phone.Screen.Describe(phone.ShownPage)));
        }
    }
}
