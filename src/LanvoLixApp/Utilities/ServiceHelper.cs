/*
 * Resolves a T from the running app's service provider, throwing InvalidOperationException when
 * none is available.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace LanvoLixApp.Utilities;

public static class ServiceHelper
{
    public static T GetService<T>() where T : class
    {
        return IPlatformApplication.Current?.Services?.GetService<T>() ?? throw new InvalidOperationException($"Service {typeof(T)} not found.");
    }
}
