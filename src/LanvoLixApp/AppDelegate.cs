/*
 * Builds the iOS MAUI app by passing MauiProgram.CreateMauiApp a local loopback base address, a
 * false flag and two no-op loggers.
 */
using CommunityToolkit.Maui;
using Foundation;
using Microsoft.Extensions.Logging.Abstractions;
using LanvoLix;
using UIKit;

namespace LanvoLixApp;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp()
    {

        var nullLogger = new NullLogger<App>();

        return MauiProgram.CreateMauiApp(new Uri("http://127.0.0.1:7116"), false, nullLogger, nullLogger);
    }
}
