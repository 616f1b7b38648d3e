// Stand-in for Sentry.Maui's UseSentry: runs the configure action only; no SDK is started (the DSN is a placeholder).
using Microsoft.Maui.Hosting;

namespace Sentry.Maui;

public class SentryMauiOptions : SentryOptions
{
}

public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
    {
        configureOptions(new SentryMauiOptions());
        return builder;
    }
}
