// Does the phone's part for the app: starts it on the headless device, runs the commands of DESIGN.md and reads the screen.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using DeviceStub;
using LanvoLix;
using Microsoft.Extensions.Logging.Abstractions;

namespace Host;

public sealed partial class Driver
{
    static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);

    /// <summary>How long after the last HTTP call the app counts as settled: reading the answer and acting on it run off the UI thread.</summary>
    static readonly TimeSpan HttpQuiet = TimeSpan.FromMilliseconds(700);
    static Output output;
    static Driver last;

    /// <summary>The longest a command waits for the app to settle.</summary>
    public static TimeSpan Cap { get; set; } = TimeSpan.FromSeconds(30);

    public MauiApp App { get; private set; }

    public Window Window { get; private set; }

    IMauiContext Context => Window.Handler.MauiContext;

    /// <summary>Installs the device and starts the app against the backend at <paramref name="api"/>, as the launchers do.</summary>
    public static Driver Start(string api)
    {
        // What the previous app still had running finishes first, so it cannot reach into the new one's storage.
        last?.Settle().GetAwaiter().GetResult();
        output?.Take();
        if (output == null)
        {
            output = new Output(Console.Out);
            Console.SetOut(output);
            Phone.Install();
            Phone.Output += output.Add;
            Phone.Ui.Unhandled += e => output.Add($"error: {e.GetType().Name}: {e.Message}");
            HttpWatch.Start();
        }
        else
            Phone.Install();
        var culture = CultureInfo.GetCultureInfo("en-US");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        var driver = new Driver();
        Phone.Ui.Invoke(() =>
        {
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            var logger = NullLogger<App>.Instance;
            driver.App = MauiProgram.CreateMauiApp(new Uri(api), false, logger, logger);
            var application = driver.App.Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = new PlatformApplication(driver.App.Services, application);
            driver.Window = (Window)application.CreateWindow(null);
            Phone.Show(driver.Window, Phone.Show(application, driver.App.Services));
        });
        driver.Settle().GetAwaiter().GetResult();
        return last = driver;
    }

    sealed record PlatformApplication(IServiceProvider Services, IApplication Application) : IPlatformApplication;

    /// <summary>Runs one command; answers with what happened meanwhile (opened, saved, errors) and the screen after it.</summary>
    public Task<string> Run(string command) => Task.Run(async () =>
    {
        command = command.Trim();
        if (command.Length == 0 || command.StartsWith('#'))
            return "";
        string error;
        try
        {
            error = await Execute(command);
        }
        catch (Exception e)
        {
            error = $"error: {e.GetType().Name}: {e.Message}";
        }
        await Settle();
        var lines = output.Take();
        if (error != null)
            lines.Add(error);
        lines.Add(await Phone.Ui.InvokeAsync(ScreenText));
        return string.Join("\n", lines);
    });

    /// <summary>
    /// Waits until the UI queue has been quiet for a while and no HTTP call is in flight (at most <see cref="Cap"/>).
    /// It blocks no thread meanwhile: the app's HTTP answers need the thread pool.
    /// </summary>
    async Task Settle()
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < Cap)
        {
            if (Phone.Ui.IsIdle(Quiet) && HttpWatch.IsQuiet(HttpQuiet))
            {
                if (!await Phone.Ui.InvokeAsync(Realize))
                    return;
            }
            else
                await Task.Delay(10);
        }
    }

    /// <summary>
    /// Does what the phone's renderer does for the page that is to be shown: creates the current shell content's
    /// page (headless MAUI never does), puts the pages from the window down to it on screen and starts its carousels
    /// at their first item. True if it changed anything.
    /// </summary>
    bool Realize()
    {
        var changed = false;
        var chain = Chain();
        foreach (var page in chain)
        {
            if (page.Handler == null)
            {
                Phone.Show(page, Context);
                changed = true;
            }
            if (page is Shell { CurrentItem.CurrentItem.CurrentItem: IShellContentController content } && content.Page == null)
            {
                content.GetOrCreateContent();
                changed = true;
            }
        }
        // A carousel on screen starts at its first item.
        foreach (var carousel in ((IVisualTreeElement)chain[^1]).GetVisualTreeDescendants().OfType<CarouselView>())
            if (carousel.CurrentItem == null && carousel.ItemsSource?.Cast<object>().FirstOrDefault() is { } first)
            {
                carousel.CurrentItem = first;
                changed = true;
            }
        return changed;
    }

    /// <summary>The pages from the window's page (or the top modal page) down to the page shown.</summary>
    List<Page> Chain()
    {
        var chain = new List<Page>();
        var page = Modal() ?? Window.Page;
        while (page != null)
        {
            chain.Add(page);
            page = page switch
            {
                Shell shell => shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.Page,
                NavigationPage navigation => navigation.CurrentPage,
                TabbedPage tabbed => tabbed.CurrentPage,
                FlyoutPage flyout => flyout.Detail,
                _ => null,
            };
            if (chain.Contains(page))
                break;
        }
        return chain;
    }

    Page Modal() => Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page?.Navigation.ModalStack.LastOrDefault();

    /// <summary>The page on screen.</summary>
    public Page Page => Phone.Ui.Invoke(() => Chain().LastOrDefault());

    /// <summary>The screen as text (DESIGN.md).</summary>
    public string Screen() => Phone.Ui.Invoke(ScreenText);

    string ScreenText()
    {
        var page = Chain().LastOrDefault();
        var text = new StringBuilder($"== {TitleOf(page)} ==\n");
        if (Modal() == null && Window.Page is Shell shell)
        {
            if (Shell.GetFlyoutBehavior(shell) != FlyoutBehavior.Disabled)
                text.Append("menu: ").AppendJoin(" | ", MenuItems(shell).Select(i => i.Title)).Append('\n');
            if (shell.CurrentItem is { } item && item.Items.Where(s => s.IsVisible).ToList() is { Count: > 1 } sections)
                text.Append("tabs: ").AppendJoin(" | ", sections.Select(s => s.Title)).Append('\n');
            if (shell.CurrentItem?.CurrentItem is { } section && section.Items.Where(c => c.IsVisible).ToList() is { Count: > 1 } contents)
                text.Append("tabs: ").AppendJoin(" | ", contents.Select(c => c.Title)).Append('\n');
        }
        foreach (var shown in Host.Screen.Read(page).Where(s => s.Printed))
            text.Append(shown.Line).Append('\n');
        foreach (var alert in Phone.Alerts)
            text.Append($"alert {Host.Screen.Flat(alert.Title)}: {Host.Screen.Flat(alert.Message)} [{string.Join(" | ", alert.Buttons)}]\n");
        return text.ToString().TrimEnd('\n');
    }

    static IEnumerable<ShellItem> MenuItems(Shell shell) => shell.Items.Where(i => i.IsVisible && Shell.GetFlyoutItemIsVisible(i));

    static string TitleOf(Page page)
    {
        if (!string.IsNullOrEmpty(page?.Title))
            return page.Title;
        for (Element e = page?.Parent; e != null; e = e.Parent)
            if (e is BaseShellItem { Title.Length: > 0 } item)
                return item.Title;
        return page?.GetType().Name ?? "(no page)";
    }
}
