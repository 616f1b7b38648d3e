// Stands in for the phone's platform handlers: the application, a window and pages "on screen", with a MauiContext,
// so that alerts can show and Application.Quit ("Terminate") is seen.
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

namespace DeviceStub;

sealed class ApplicationHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, ApplicationHandler>(), Commands)
{
    static readonly CommandMapper<IApplication, ApplicationHandler> Commands = new()
    {
        ["Terminate"] = (handler, application, args) => Phone.Report("quit"),
    };

    protected override object CreatePlatformElement() => new object();
}

sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>(), new CommandMapper<IWindow, WindowHandler>())
{
    protected override object CreatePlatformElement() => new object();
}

sealed class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>(), new CommandMapper<IView, PageHandler>())
{
    protected override object CreatePlatformView() => new object();
}
