// Stands in for the phone itself: installs every device service MAUI's portable build leaves unimplemented, and shows windows and pages.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace DeviceStub;

public static class Phone
{
    static readonly SwitchableConnectivity connectivity = new();

    /// <summary>The one UI thread; the app runs on it.</summary>
    public static UiThread Ui { get; private set; }

    /// <summary>The file that the next file or photo pick returns (then cleared); null means the user cancels.</summary>
    public static string NextFile { get; set; }

    /// <summary>Where the phone is (null: no fix), and the address found there (null: none).</summary>
    public static Location Position { get; set; } = new(52.0907, 5.1214, 10) { Accuracy = 5 };

    public static Placemark Address { get; set; } = new()
    {
        Thoroughfare = "Oudegracht", SubThoroughfare = "1", Locality = "Utrecht", AdminArea = "Utrecht",
        PostalCode = "3511 AA", CountryName = "Netherlands", CountryCode = "NL",
    };

    /// <summary>Every address the Launcher was asked to open.</summary>
    public static List<string> Opened { get; } = new();

    /// <summary>The dialogs waiting for an answer, oldest first.</summary>
    public static List<Alert> Alerts { get; } = new();

    /// <summary>Lines the phone reports ("opened &lt;uri&gt;"); without a listener they go to the console.</summary>
    public static event Action<string> Output;

    internal static void Report(string line)
    {
        if (Output != null)
            Output(line);
        else
            Console.WriteLine(line);
    }

    public static bool Online
    {
        get => connectivity.NetworkAccess == NetworkAccess.Internet;
        set => Ui.Invoke(() => connectivity.Set(value));
    }

    /// <summary>Installs the device once per process; later calls forget what the app stored (a fresh install).</summary>
    public static void Install()
    {
        if (Ui != null)
        {
            Ui.Invoke(Reset);
            return;
        }
        Ui = new UiThread();
        Reset();
        var info = new PhoneInfo();
        var pickers = new GivenFilePicker();
        var location = new SetLocation();
        Set(typeof(Connectivity), "SetCurrent", connectivity);
        Set(typeof(Launcher), "SetDefault", new RecordingLauncher());
        Set(typeof(FilePicker), "SetDefault", pickers);
        Set(typeof(MediaPicker), "SetDefault", pickers);
        Set(typeof(Geolocation), "SetDefault", location);
        Set(typeof(Geocoding), "SetCurrent", location);
        Set(typeof(DeviceInfo), "SetCurrent", info);
        Set(typeof(DeviceDisplay), "SetCurrent", info);
        Set(typeof(AppInfo), "SetCurrent", info);
        Set(typeof(FileSystem), "SetCurrent", info);
        Set(typeof(MainThread), "SetCustomImplementation", new Func<bool>(() => Ui.IsCurrent), new Action<Action>(a => Ui.Dispatch(a)));
        DispatcherProvider.SetCurrent(Ui);
        GrantedPermissions.Install();
        FileTypes.Install();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedFontSizes());
    }

    static void Reset()
    {
        Set(typeof(Preferences), "SetDefault", new MemoryPreferences());
        Set(typeof(SecureStorage), "SetDefault", new MemorySecureStorage());
        connectivity.Set(true);
        connectivity.Clear();
        NextFile = null;
        Opened.Clear();
        Alerts.Clear();
        Ui.Timers.Clear();
    }

    static void Set(Type type, string method, params object[] args) =>
        (type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, args);

    /// <summary>Runs the app: it gets a handler whose MauiContext serves the app's services and the phone's dialogs.</summary>
    public static IMauiContext Show(IApplication application, IServiceProvider services)
    {
        var context = new MauiContext(new PhoneServices(services));
        var handler = new ApplicationHandler();
        handler.SetMauiContext(context);
        application.Handler = handler;
        return context;
    }

    /// <summary>Puts the window on screen.</summary>
    public static void Show(IWindow window, IMauiContext context)
    {
        var handler = new WindowHandler();
        handler.SetMauiContext(context);
        window.Handler = handler;
    }

    /// <summary>Puts a page on screen (it gets a handler, so MAUI treats it as shown), once.</summary>
    public static void Show(Page page, IMauiContext context)
    {
        if (page.Handler != null)
            return;
        var handler = new PageHandler();
        handler.SetMauiContext(context);
        page.Handler = handler;
    }
}

/// <summary>The app's services plus the phone's dialogs, under the keys MAUI's AlertManager looks for.</summary>
sealed class PhoneServices(IServiceProvider app) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) =>
            new Func<Page, AlertArguments, Task<bool>>(Alert.ShowAlert),
        "Microsoft.Maui.Controls.DisplayActionSheet" when serviceType == typeof(Func<Page, ActionSheetArguments, Task<string>>) =>
            new Func<Page, ActionSheetArguments, Task<string>>(Alert.ShowActionSheet),
        "Microsoft.Maui.Controls.DisplayPrompt" when serviceType == typeof(Func<Page, PromptArguments, Task<string>>) =>
            new Func<Page, PromptArguments, Task<string>>(Alert.ShowPrompt),
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} ({serviceKey}).");
}
