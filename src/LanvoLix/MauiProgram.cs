using System.Diagnostics;
using System.Net;
using CommunityToolkit.Maui;
using LanvoLix.Services;
using Syncfusion.Maui.Core.Hosting;
using Sentry.Maui;
using LanvoLix.MAUI.App.Utilities;
using Microsoft.Extensions.Logging;

#if ANDROID
using Microsoft.Maui.Platform;
using Microsoft.Maui.Handlers;
#endif

namespace LanvoLix;

public static class MauiProgram
{
    public static IServiceProvider AppServices { get; private set; }

    /// <summary>
    /// Called by the platform launchers: apiBase is the backend's address, useBasicAuthentication
    /// sends the user's credentials on every call instead of a bearer token.
    /// </summary>
    public static MauiApp CreateMauiApp(Uri apiBase, bool useBasicAuthentication, ILogger<App> logger, ILogger<App> startupLogger)
    {
        App.ApiUrl = apiBase.ToString().TrimEnd('/');
        App.UseBasicAuthentication = useBasicAuthentication;
        return CreateMauiApp();
    }

    public static MauiApp CreateMauiApp()
    {
        var stopwatch = Stopwatch.StartNew();
        var builder = MauiApp.CreateBuilder();
        builder.Services
            .AddHttpClient("LanvoLixApi", c => c.Timeout = TimeSpan.FromSeconds(15))
            .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                ConnectTimeout = TimeSpan.FromSeconds(5),        // fail fast when server down
                PooledConnectionLifetime = TimeSpan.FromMinutes(2),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(1),
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            });
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureSyncfusionCore()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            })
            .UseSentry(options =>
            {
                options.Dsn = "YOUR_SENTRY_DSN";
                options.Debug = false;
            });

        builder.Services.AddSingleton<OrganisationService>();
        builder.Services.AddSingleton<OrganisationContext>();
        builder.Services.AddSingleton<ConnectivityWatcher>();

        builder.Services.AddTransient<LoginService>();
        builder.Services.AddSingleton<LoginManager>();

        // Configure Android autofill after builder is created
        ConfigureAndroidAutofill();

        var app = builder.Build();
        AppServices = app.Services;
        return app;
    }

    private static void ConfigureAndroidAutofill()
    {
#if ANDROID
        // Hook into entry handler creation to set autofill hints BEFORE entry is created
        EntryHandler.Mapper.AppendToMapping("AutofillHints", (handler, view) =>
        {
            if (handler.PlatformView is not Android.Widget.EditText androidEditText)
                return;

            if (view is not Microsoft.Maui.Controls.Entry entry)
                return;

            // Enable autofill
            androidEditText.ImportantForAutofill = Android.Views.ImportantForAutofill.Yes;

            // Check if this is a login entry or email field
            bool isLoginEntry = entry.AutomationId == "Login" || 
                               entry.Keyboard == Keyboard.Email;

            if (isLoginEntry)
            {
                androidEditText.SetAutofillHints(new[] { 
                    Android.Views.View.AutofillHintUsername, 
                    Android.Views.View.AutofillHintEmailAddress 
                });
            }
            else if (entry.AutomationId == "Password" || entry.IsPassword)
            {
                androidEditText.SetAutofillHints(new[] { Android.Views.View.AutofillHintPassword });
            }
        });
#endif
    }
}
