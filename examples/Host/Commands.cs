// The commands a phone user gives (DESIGN.md): tap, type, pick, switch, check, date, time, menu, tab, answer, file, back, network, wait.
using System.Globalization;
using System.Reflection;
using DeviceStub;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Picker;

namespace Host;

public sealed partial class Driver
{
    /// <summary>
    /// The method that raises Tapped on a TapGestureRecognizer is not public, so it is looked up
    /// once by reflection. If it cannot be found, the static initializer throws and the Driver type
    /// fails to load, instead of the first tap failing later.
    /// </summary>
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingMethodException(nameof(TapGestureRecognizer), "SendTapped");

    /// <summary>Carries out one command; returns an error line, or null.</summary>
    async Task<string> Execute(string command)
    {
        var space = command.IndexOf(' ');
        var verb = space < 0 ? command : command[..space];
        var rest = space < 0 ? "" : command[(space + 1)..].Trim();
        var equals = rest.IndexOf(" = ", StringComparison.Ordinal);
        var target = equals < 0 ? rest : rest[..equals].Trim();
        var value = equals < 0 ? null : rest[(equals + 3)..].Trim();
        // These verbs do not touch controls, so they run off the UI thread. "wait" in particular
        // has to, because it awaits Settle, which itself invokes on the UI queue. "screen" does
        // nothing here, since Run prints the screen after every command anyway.
        switch (verb)
        {
            case "screen":
                return null;
            case "wait":
                // The number is read in the invariant culture, so "1.5" means one and a half
                // seconds. A value that is not a number throws, and Run turns that into an error
                // line.
                await Wait(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                return null;
            case "network":
                // Any word other than exactly "on", including an empty one, takes the phone
                // offline.
                await Phone.Ui.InvokeAsync(() => Phone.Online = rest == "on");
                return null;
            case "file":
                if (!File.Exists(rest))
                    return $"error: no file {rest}";
                Phone.NextFile = Path.GetFullPath(rest);
                return null;
        }
        // Every remaining verb reads or changes controls, so it runs as a single call on the UI
        // thread. When " = " is missing, value is null: "type" then clears the text, "switch" and
        // "check" turn off, and "date" and "time" throw from ParseExact, which Run reports.
        return await Phone.Ui.InvokeAsync(() => verb switch
        {
            "menu" => Menu(rest),
            "tab" => Tab(rest),
            "tap" => Tap(rest),
            "type" => Set(target, "entry", s => ((InputView)s.Element).Text = value ?? ""),
            "pick" => Set(target, "picker", s => Pick(s.Element, value)),
            "switch" => Set(target, "switch", s => ((Switch)s.Element).IsToggled = value == "on"),
            "check" => Set(target, "check", s => ((CheckBox)s.Element).IsChecked = value == "on"),
            "date" => Set(target, "date", s => ((DatePicker)s.Element).Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture)),
            "time" => Set(target, "time", s => SetTime(s.Element, TimeSpan.ParseExact(value, @"h\:mm", CultureInfo.InvariantCulture))),
            "answer" => Answer(target, value),
            "back" => Back(),
            _ => $"error: unknown command {verb}",
        });
    }

    /// <summary>
    /// An exact, case-blind match on a trimmed name wins over a substring match, whatever their
    /// order. With buttons "Save draft" and "Save", the name "save" picks "Save". With only "Save
    /// draft", the second pass picks it. The candidates are listed once because they are scanned
    /// twice, null names never match, and the result is null when nothing fits.
    /// </summary>
    static Shown Find(IEnumerable<Shown> candidates, string name, Func<Shown, IEnumerable<string>> names)
    {
        var list = candidates.ToList();
        return list.FirstOrDefault(s => names(s).Any(n => string.Equals(n?.Trim(), name, StringComparison.OrdinalIgnoreCase)))
            ?? list.FirstOrDefault(s => names(s).Any(n => n?.Contains(name, StringComparison.OrdinalIgnoreCase) == true));
    }

    /// <summary>
    /// Screen gives kind "entry" only to Entry, Editor and SearchBar, and "switch", "check" and
    /// "date" only to Switch, CheckBox and DatePicker. So the casts in the setters passed by
    /// Execute hold once the kind filter has matched.
    /// </summary>
    string Set(string name, string kind, Action<Shown> set)
    {
        var shown = Find(Host.Screen.Read(Page).Where(s => s.Kind == kind), name, s => s.Keys);
        if (shown == null)
            return $"error: no {kind} {name}";
        // A read-only entry is refused with the same message as a disabled control.
        if (!shown.Enabled || shown.Element is InputView { IsReadOnly: true })
            return $"error: {kind} {name} is disabled";
        set(shown);
        return null;
    }

    /// <summary>
    /// Item texts go through Find, so an exact title beats a partial one. A missing item throws
    /// ArgumentException, which Run reports as an error line.
    /// </summary>
    static void Pick(Element picker, string item)
    {
        if (picker is Picker p)
        {
            var match = Find(p.Items.Select((text, i) => new Shown { Text = text, Item = i }), item, s => new[] { s.Text })
                ?? throw new ArgumentException($"no item {item}");
            // For a plain Picker, Item carries the boxed index of the matching entry in Items.
            p.SelectedIndex = (int)match.Item;
            return;
        }
        var combo = (SfComboBox)picker;
        // A combo box is matched by the display text of each source item. Its selection is the
        // source object itself, and a null ItemsSource gives no candidates.
        var found = Find(combo.ItemsSource?.Cast<object>().Select(o => new Shown { Text = combo.GetDisplayText(o), Item = o }) ?? Enumerable.Empty<Shown>(), item, s => new[] { s.Text })
            ?? throw new ArgumentException($"no item {item}");
        combo.SelectedItem = found.Item;
    }

    /// <summary>
    /// The two controls that Screen reports as kind "time" each keep the time in a differently
    /// named property.
    /// </summary>
    static void SetTime(Element picker, TimeSpan time)
    {
        if (picker is TimePicker t)
            t.Time = time;
        else
            ((SfTimePicker)picker).SelectedTime = time;
    }

    /// <summary>
    /// Taps are searched by keys, shown text and name. Besides the listed kinds, this also reaches
    /// links and tappable containers, because they carry a Tap. The first match in screen order
    /// wins.
    /// </summary>
    string Tap(string name)
    {
        var shown = Find(Host.Screen.Read(Page).Where(s => s.Tap != null || s.Kind is "button" or "image" or "radio" or "check" or "switch" or "row"),
            name, s => s.Keys.Append(s.Text).Append(s.Name));
        if (shown == null)
            return $"error: nothing to tap: {name}";
        if (!shown.Enabled)
            return $"error: {name} is disabled";
        switch (shown.Element)
        {
            // A tap gesture takes precedence over the control's own behaviour. A Span is not a
            // View, so its parent label is passed as the sender.
            case var _ when shown.Tap != null:
                SendTapped.Invoke(shown.Tap, new object[] { shown.Element as View ?? (View)shown.Element.Parent, null });
                break;
            // Pressed, released and clicked are raised in the order a finger produces them, so
            // handlers on any of the three run.
            case IButtonController button:
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                break;
            // A radio button is only ever turned on, whereas a check box or a switch flips its
            // state.
            case RadioButton radio:
                radio.IsChecked = true;
                break;
            case CheckBox check:
                check.IsChecked = !check.IsChecked;
                break;
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                break;
            // For a row, Element is the list and Item the bound object. In Multiple mode, Remove
            // returns false when the item was not selected, and only then is it added, so a tap
            // toggles it.
            case SelectableItemsView list when shown.Kind == "row":
                if (list.SelectionMode == SelectionMode.Multiple)
                {
                    if (!list.SelectedItems.Remove(shown.Item))
                        list.SelectedItems.Add(shown.Item);
                }
                else if (list.SelectionMode == SelectionMode.Single)
                    list.SelectedItem = shown.Item;
                else
                    return $"error: row {name} cannot be selected";
                break;
            default:
                return $"error: {name} cannot be tapped";
        }
        return null;
    }

    /// <summary>
    /// Only a Shell offers a menu. Its items are the visible flyout items, matched by title, and
    /// selecting one goes through the shell controller before the flyout is closed.
    /// </summary>
    string Menu(string title)
    {
        if (Window.Page is not Shell shell)
            return "error: no menu";
        var item = Find(MenuItems(shell).Select(i => new Shown { Element = i, Text = i.Title }), title, s => new[] { s.Text });
        if (item == null)
            return $"error: no menu item {title}";
        ((IShellController)shell).OnFlyoutItemSelected(item.Element);
        shell.FlyoutIsPresented = false;
        return null;
    }

    /// <summary>
    /// The sections of the current shell item are searched first, then the contents of the current
    /// section. This is the same order in which ScreenText prints the two "tabs" lines.
    /// </summary>
    string Tab(string title)
    {
        if (Window.Page is not Shell { CurrentItem: { } item })
            return "error: no tabs";
        var section = Find(item.Items.Where(s => s.IsVisible).Select(s => new Shown { Element = s, Text = s.Title }), title, s => new[] { s.Text });
        if (section != null)
        {
            item.CurrentItem = (ShellSection)section.Element;
            return null;
        }
        // A shell item without a current section yields no contents, so the command ends with "no
        // tab".
        var content = Find((item.CurrentItem?.Items ?? new List<ShellContent>()).Where(c => c.IsVisible).Select(c => new Shown { Element = c, Text = c.Title }), title, s => new[] { s.Text });
        if (content == null)
            return $"error: no tab {title}";
        item.CurrentItem.CurrentItem = (ShellContent)content.Element;
        return null;
    }

    /// <summary>
    /// Only the newest alert is answered. The button comes from the target and the optional text
    /// from after " = ", and Answer returns false when the alert has no button of that name.
    /// </summary>
    static string Answer(string button, string text)
    {
        var alert = Phone.Alerts.LastOrDefault();
        if (alert == null)
            return "error: no alert";
        return alert.Answer(button, text) ? null : $"error: the alert has no button {button}";
    }

    /// <summary>The phone's back button: a waiting dialog is cancelled, else the page may handle it, else the top page goes.</summary>
    string Back()
    {
        // The newest alert is answered with its last button.
        if (Phone.Alerts.LastOrDefault() is { } alert)
        {
            alert.Answer(alert.Buttons[^1]);
            return null;
        }
        var chain = Chain();
        // The page on top gets the first chance, and true means it handled the press.
        if (chain[^1].SendBackButtonPressed())
            return null;
        // The innermost NavigationPage holding more than one page is popped first, then the top
        // modal page, then the current shell section's stack. The pops are not awaited, so the
        // Settle in Run waits for them to finish.
        if (chain.OfType<NavigationPage>().LastOrDefault() is { Navigation.NavigationStack.Count: > 1 } navigation)
            navigation.PopAsync();
        else if (Modal() != null)
            Window.Navigation.PopModalAsync();
        else if (Window.Page is Shell { CurrentItem.CurrentItem: { } section } && section.Navigation.NavigationStack.Count > 1)
            section.Navigation.PopAsync();
        else
            return "error: nothing to go back to";
        return null;
    }

    /// <summary>Lets <paramref name="span"/> of real time pass, the dispatcher timers ticking in step with it.</summary>
    async Task Wait(TimeSpan span)
    {
        // Until settles the app and then sleeps until the stopwatch reaches the given offset, so
        // timers never run ahead of real time. The final Until(span) makes sure the whole span has
        // passed.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        async Task Until(TimeSpan at)
        {
            await Settle();
            if (at > clock.Elapsed)
                await Task.Delay(at - clock.Elapsed);
        }
        await Phone.Ui.AdvanceAsync(span, Until);
        await Until(span);
    }
}
