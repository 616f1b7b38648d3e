// Stand-in for Syncfusion.Maui.Core.Hosting's ConfigureSyncfusionCore (the stand-in controls need no handlers).
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.Core.Hosting;

public static class HostingExtensions
{
    public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
}
