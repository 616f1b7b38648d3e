// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit (nothing to register headless).
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
