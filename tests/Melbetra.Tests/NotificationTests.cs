/*
 * Drives a signed-in app with simulated notifications of several types and checks which page the
 * app lands on once the sync page has come and gone.
 */
using System;
using System.Linq;
using Melbetra.ViewModels;
using Melbetra.Views;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    public class NotificationTests
    {
        /// <summary>A notification tapped, as MainActivity hands it on, opens its page behind the sync page.</summary>
        [Fact]
        public void ANotificationOpensItsPage()
        {
            using var harness = Harness.SignedIn("paolo.galli@limo.example");
            harness.WaitFor<HomePage>();

            // Land counts the history first, so only pages pushed after the notification count. It
            // waits until a SyncPage shows up among those pages and has been replaced, then lets
            // the harness go idle before reading the shown page.
            Page Land(string type, string id = null, string url = null)
            {
                int before = harness.Run(() => harness.Phone.History.Count);
                harness.Phone.Notify(type, id, url);
                harness.Until(() => harness.Phone.History.Skip(before).Any(p => p is SyncPage) && !(harness.Phone.ShownPage is SyncPage), $"the landing of {type}");
                harness.Idle();
                return harness.Run(() => harness.Phone.ShownPage);
            }

            var web = Assert.IsType<GenericWebViewWrapperPage>(Land("redirect", url: "https://limo.example/news"));
            Assert.Equal("https://limo.example/news", ((GenericWebViewWrapperPageViewModel)web.BindingContext).Url);
            Assert.IsType<MarketplaceDetailPage>(Land("marketplace", "2002"));
            Assert.IsType<MarketplaceListPage>(Land("marketplace", ""));
            // An unknown marketplace id ends on the error page, while an unknown trip id falls
            // back to the home page.
            Assert.IsType<OopsPage>(Land("marketplace", "999999"));
            Assert.IsType<HomePage>(Land("tripdetail", "999999"));
            Assert.IsType<BookingConfermaPage>(Land("tripdetail", "1004"));
            // A trip opened from a notification also becomes the stored current trip.
            Assert.Equal(1004, harness.Run(() => Nostromo.Container.Default.Resolve<Interfaces.IViaggioPersistence>().GetStoredViaggio().IDViaggio));
            Assert.IsType<HomePage>(Land("generic"));
            Assert.IsType<HomePage>(Land(null));
        }
    }
}
