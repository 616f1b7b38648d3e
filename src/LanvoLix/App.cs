/*
 * Application subclass that fills the app-wide resource dictionary in its constructor: a
 * localisation converter, a separator colour and styles for buttons, switches and radio buttons.
 * When the window is created, it opens the AppShell and starts the connectivity watcher passed in
 * through the constructor. The static properties are read as shared settings by the rest of the
 * app.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Utilities;

namespace LanvoLix;

/// <summary>
/// The application: the backend address and switches that MauiProgram sets, the app-wide
/// resources the pages look up (there is no App.xaml), and a window that holds the AppShell.
/// </summary>
public class App : Application
{
    public static string ApiUrl { get; set; }
    public static string Url { get; set; } = "https://timesheet-maker.example";
    public static string Version { get; } = typeof(App).Assembly.GetName().Version!.ToString(3);
    public static bool UseBasicAuthentication { get; set; }
    public static bool EnableNewOrganisationSignup { get; set; }

    private readonly ConnectivityWatcher _connectivityWatcher;

    public App(ConnectivityWatcher connectivityWatcher)
    {
        _connectivityWatcher = connectivityWatcher;
        // Eight hex digits are read with the alpha first, so the highlight colour is opaque.
        var dark = Color.FromArgb("#1B3147");
        var highlight = Color.FromArgb("#FFB5BE21");
        Resources.Add("L10n", new L10nConverter());
        Resources.Add("SeparatorColor", Colors.LightGray);
        // The two button styles differ only in background and are keyed, so each button opts in by
        // key.
        Resources.Add("ButtonStyle", ButtonStyle(dark));
        Resources.Add("ButtonStyleHighlighted", ButtonStyle(highlight));
        Resources.Add("SwitchStyle", new Style(typeof(Switch)) { Setters = { new Setter { Property = Switch.OnColorProperty, Value = highlight } } });
        Resources.Add("RadioButtonStyle", new Style(typeof(RadioButton)) { Setters = { new Setter { Property = RadioButton.TextColorProperty, Value = Colors.Black } } });
    }

    private static Style ButtonStyle(Color background) => new(typeof(Button))
    {
        Setters =
        {
            new Setter { Property = Button.BackgroundColorProperty, Value = background },
            new Setter { Property = Button.TextColorProperty, Value = Colors.White },
            new Setter { Property = Button.MarginProperty, Value = new Thickness(5) },
        }
    };

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = new Window(new AppShell());
        // The watcher starts only once a window exists, each time one is created.
        _connectivityWatcher.Start();
        return window;
    }
}
