// Stands in for the phone's platform handlers: a window and pages "on screen", with a MauiContext, so alerts can show.
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

namespace DeviceStub;

sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>(), new CommandMapper<IWindow, WindowHandler>())
{
    protected override object CreatePlatformElement() => new object();
}

sealed class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>(), new CommandMapper<IView, PageHandler>())
{
    protected override object CreatePlatformView() => new object();
}
