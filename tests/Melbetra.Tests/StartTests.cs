/*
 * Checks where the app lands on start: with nothing stored, the history must be exactly SyncPage
 * then ScegliAziendaPage, and with a customer stored through Harness.SignedIn, home must show the
 * customer view and, in time, a Transfer tile.
 */
using System.Linq;
using Melbetra.ViewModels;
using Melbetra.Views;
using Xunit;

namespace Melbetra.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithNoStoredUserTheSyncPageLeadsToTheCompanyChoice()
        {
            using var harness = new Harness();
            harness.WaitFor<ScegliAziendaPage>();
            Assert.Equal(new[] { typeof(SyncPage), typeof(ScegliAziendaPage) }, harness.Run(() => harness.Phone.History.Select(p => p.GetType()).ToArray()));
        }

        [Fact]
        public void AStoredValidatedCustomerReachesHomeWithItsTiles()
        {
            using var harness = Harness.SignedIn("mario.rossi@example.com");
            harness.WaitFor<HomePage>();
            var home = harness.ViewModel<HomePageViewModel>();
            Assert.True(home.IsCliente);
            // Features may still be null while loading, so the condition compares with true.
            harness.Until(() => home.Features?.Any(f => f.Type == "Transfer") == true, "the Transfer tile");
        }
    }
}
