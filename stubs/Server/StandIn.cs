// Part of the back-end stand-in (stubs/Server): the server itself. StandIn starts the ASP.NET Core
// minimal API on a loopback port with data seeded afresh, logs one line per request, and gives the
// phone stand-in and the tests what they need: its address, the one-time codes it "sent", a way to
// mark a Nexi payment as done (nothing over HTTP can), and its data. Program runs it alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class StandIn : IDisposable
    {
        private readonly WebApplication app;
        private readonly Random random = new Random();

        private StandIn(WebApplication app, StandInData data)
        {
            this.app = app;
            Data = data;
        }

        /// <summary>The root of every address the app calls, with the trailing slash.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>The in-memory data, so that tests can check what was stored.</summary>
        public StandInData Data { get; }

        /// <summary>Starts the server in-process on a free loopback port (or on the given address),
        /// seeded afresh from seed.json.</summary>
        public static StandIn Start(string url = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                EnvironmentName = Environments.Production,
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            // The server may run inside another program (the phone stand-in, the tests): it leaves
            // that program's Ctrl+C and termination signals alone.
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 32 * 1024 * 1024);
            WebApplication app = builder.Build();

            var data = StandInData.Load(StandInData.ReadSeedText(), DateTime.Now);
            var server = new StandIn(app, data);

            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                finally
                {
                    Console.WriteLine($"[server] {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
                }
            });

            SignInEndpoints.Map(app, server);
            CompanyEndpoints.Map(app, server);
            TripEndpoints.Map(app, server);
            DriverEndpoints.Map(app, server);
            PaymentEndpoints.Map(app, server);
            MarketplaceEndpoints.Map(app, server);
            LoyaltyEndpoints.Map(app, server);
            WebPages.Map(app, server);

            app.MapFallback((HttpContext http) => Wire.NotFound($"No such address: {http.Request.Method} {http.Request.Path}"));

            app.StartAsync().GetAwaiter().GetResult();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() ?? url;
            server.BaseUrl = address.Replace("://[::]", "://127.0.0.1").Replace("://0.0.0.0", "://127.0.0.1").Replace("://localhost", "://127.0.0.1").TrimEnd('/') + "/";
            return server;
        }

        /// <summary>The last one-time code sent to that email or phone, or null.</summary>
        public string LastOneTimeCode(string emailOrPhone)
        {
            lock (Data.Sync)
            {
                return Data.Codes.LastOrDefault(c => Matches(c.Address, emailOrPhone))?.Code;
            }
        }

        /// <summary>Marks the Nexi payment of a trip as done. Only a test's own call does this.</summary>
        public void SetNexiPaid(int idViaggio)
        {
            lock (Data.Sync)
            {
                Data.NexiPaidTrips.Add(idViaggio);
            }
        }

        public void Dispose()
        {
            try
            {
                app.StopAsync().GetAwaiter().GetResult();
            }
            finally
            {
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        internal static bool Matches(string address, string emailOrPhone)
        {
            if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(emailOrPhone))
            {
                return false;
            }
            return string.Equals(address.Trim(), emailOrPhone.Trim(), StringComparison.OrdinalIgnoreCase)
                || (!address.Contains('@') && !emailOrPhone.Contains('@') && StandInData.SamePhone(address, emailOrPhone));
        }

        /// <summary>Makes a 6-digit code for a user at an address and "sends" it: prints it.</summary>
        internal string SendCode(User user, string address)
        {
            string code = random.Next(0, 1000000).ToString("000000");
            Data.Codes.Add(new OneTimeCode { Address = address, UserId = user.Id, Code = code, Sent = DateTime.Now });
            Console.WriteLine($"[server] one-time code for {address}: {code}");
            return code;
        }

        internal string NewToken() => Guid.NewGuid().ToString("N") + random.Next().ToString("x8");

        /// <summary>An absolute address on this server for a path such as "public/loghi/limo.png";
        /// absolute URLs stay as they are.</summary>
        internal string Url(string pathOrUrl)
        {
            if (string.IsNullOrWhiteSpace(pathOrUrl) || pathOrUrl.Contains("://"))
            {
                return pathOrUrl;
            }
            return (BaseUrl ?? "/") + pathOrUrl.TrimStart('/');
        }
    }

    /// <summary>A host lifetime that listens to no signal: whoever started the server stops it.</summary>
    internal sealed class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5000";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[i + 1].Split(';')[0];
                }
                else if (args[i].StartsWith("--urls=", StringComparison.Ordinal))
                {
                    url = args[i].Substring("--urls=".Length).Split(';')[0];
                }
            }
            using StandIn server = StandIn.Start(url);
            Console.WriteLine($"[server] back-end stand-in listening on {server.BaseUrl} (set MELBETRA_SERVER={server.BaseUrl}); Ctrl+C stops it");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; done.Set(); });
            done.Wait();
            Console.WriteLine("[server] stopping");
            return 0;
        }
    }
}
