/*
 * Android entry point that builds the MAUI app through the same MauiProgram.CreateMauiApp factory
 * as the iOS delegate, here with an HTTPS base address and no-op loggers.
 */
using Android.App;
using Android.Runtime;
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging.Abstractions;
using LanvoLix;
using Syncfusion.Licensing;

namespace LanvoLixApp
{
    [Application]
    // | ApplicationName is optional. It defaults to the `@Android.App.Application` subclass name.
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp()
        {
            var nullLogger = new NullLogger<App>();
            // The Syncfusion license is registered before the app is built, so it is already in
            // place when pages create Syncfusion controls.
            SyncfusionLicenseProvider.RegisterLicense(SecretMan.GetSyncfusionKey());

            // Create and return the MauiApp
            return MauiProgram.CreateMauiApp(new Uri("https://api.example"), false, nullLogger, nullLogger);
        }
    }
}
