using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melbetra.Tests
{
    /// <summary>
    /// One run of the app for a test: a fresh back-end stand-in, a fresh app-data folder, and the
    /// app started on the phone stand-in as MainActivity starts it.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly string appData = Path.Combine(Path.GetTempPath(), "melbetra-tests", Guid.NewGuid().ToString("N"));

        public Harness()
        {
            Server = global::Server.StandIn.Start();
            Environment.SetEnvironmentVariable("MELBETRA_SERVER", Server.BaseUrl);
            Environment.SetEnvironmentVariable("MELBETRA_STORAGE", global::Phone.Backend.Emulator);
            Environment.SetEnvironmentVariable("PHONE_APPDATA", appData);
            global::Phone.Backend.CreateStorageContainer();
            Phone = global::Phone.Phone.Start();
        }

        public global::Server.StandIn Server { get; }

        public global::Phone.Phone Phone { get; private set; }

        /// <summary>Signs the user in through the app's own services, then starts the app again, as a user opening the app later.</summary>
        public static Harness SignedIn(string email, string companyCode = "LIMO")
        {
            var harness = new Harness();
            harness.WaitFor<Views.ScegliAziendaPage>();
            // Off the main thread, as the services' awaits would otherwise wait for the thread that waits for them.
            System.Threading.Tasks.Task.Run(() =>
            {
                var api = Container.Default.Resolve<IRalneTra>();
                var users = Container.Default.Resolve<IUserPersistence>();
                var settings = Container.Default.Resolve<IAppSettingsHandler>();
                var company = api.SearchAziendaLimo(companyCode).Result.Single();
                users.SaveAzienda(company);
                settings.ID_Azienda = companyCode;
                settings.InitSettings().Wait();
                var login = api.Login(email, company.Id.ToString());
                Assert.True(login.success, login.message);
                var user = Newtonsoft.Json.JsonConvert.DeserializeObject<Registration>(login.payload.ToString());
                var burnt = api.BurnOTP(user.phone, user.email, harness.Server.LastOneTimeCode(email), company.Id.ToString());
                Assert.True(burnt.success, burnt.message);
                users.SaveUser(Newtonsoft.Json.JsonConvert.DeserializeObject<Registration>(burnt.payload.ToString()));
            }).GetAwaiter().GetResult();
            harness.Restart();
            return harness;
        }

        /// <summary>Closes the app and opens it again on the same phone data.</summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = global::Phone.Phone.Start();
        }

        public void Run(Action work) => Phone.Run(work);

        public T Run<T>(Func<T> work) => Phone.Run(work);

        /// <summary>Waits until a page of that type is shown and the app is idle; gives back its view-model.</summary>
        public TPage WaitFor<TPage>() where TPage : Page => Phone.WaitForPage<TPage>(Timeout);

        public TViewModel ViewModel<TViewModel>() where TViewModel : class =>
            Run(() => Phone.ShownPage?.BindingContext as TViewModel) ?? throw new InvalidOperationException($"shown: {Run(() => Phone.ShownPage?.GetType().Name)}");

        /// <summary>Runs a command of the shown page's view-model, as a tap does.</summary>
        public void Tap(Func<ICommand> command, object parameter = null)
        {
            Run(() =>
            {
                ICommand c = command();
                Assert.True(c.CanExecute(parameter), "the command cannot run now");
                c.Execute(parameter);
            });
        }

        public void Idle() => Phone.MainThread.WaitIdle(Timeout);

        /// <summary>Waits until the condition, read on the main thread, holds; fails the test otherwise.</summary>
        public void Until(Func<bool> condition, string what = "the condition")
        {
            Assert.True(Phone.WaitFor(condition, Timeout), $"timed out waiting for {what}");
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
            try
            {
                Directory.Delete(appData, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
