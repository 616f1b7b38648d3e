// Replacement backend: the host of the in-memory LanvoLix API (run it, or start it in-process with BackendServer.Start).
using LanvoLixApi;

BackendServer.Create(args).Run();

namespace LanvoLixApi
{
    using Microsoft.AspNetCore.Hosting.Server;
    using Microsoft.AspNetCore.Hosting.Server.Features;

    public static class BackendServer
    {
        /// <summary>Builds the app with its routes over the given store (seed.json when none).</summary>
        public static WebApplication Create(string[] args, Store store = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(Store).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(store ?? Store.Load());
            // PascalCase out, as the app's models are named; names are read case-insensitively.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

            var app = builder.Build();

            // Without sign-in: the token endpoints and the free trial sign-up.
            app.MapSignIn();

            // Everything else needs Authorization (and otpAuth for two-factor users).
            var api = app.MapGroup("").RequireSignedInUser();
            api.MapLogin();
            api.MapHours();
            api.MapTimer();
            api.MapCosts();
            api.MapLeave();
            api.MapApprovals();
            api.MapProjects();
            // Area endpoints: one line per area.

            return app;
        }

        /// <summary>Builds and starts the server on a loopback URL (port 0 picks a free port; read it with Url()).</summary>
        public static WebApplication Start(string url = "http://127.0.0.1:0", Store store = null)
        {
            var app = Create(new[] { "--urls", url, "--Logging:LogLevel:Default=Warning" }, store);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The address the started server listens on, e.g. http://127.0.0.1:54321 (no trailing slash).</summary>
        public static string Url(this WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
    }
}
