// Stands in for the phone's alert dialogs: DisplayAlert, DisplayActionSheet and DisplayPrompt wait until the host answers.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace DeviceStub;

/// <summary>A dialog on screen: its buttons in the order shown, and how to answer it.</summary>
public sealed class Alert
{
    internal Func<string, string, bool> answer;

    public Page Page { get; init; }
    public string Title { get; init; }
    public string Message { get; init; }
    public IReadOnlyList<string> Buttons { get; init; }

    /// <summary>Presses <paramref name="button"/> (for a prompt, with <paramref name="text"/> typed). False if no such button.</summary>
    public bool Answer(string button, string text = null)
    {
        var match = Buttons.FirstOrDefault(b => b == button) ?? Buttons.FirstOrDefault(b => b.Contains(button, StringComparison.OrdinalIgnoreCase));
        if (match == null || !answer(match, text))
            return false;
        Phone.Alerts.Remove(this);
        return true;
    }

    internal static Task<bool> ShowAlert(Page page, AlertArguments a)
    {
        var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
        Show(page, a.Title, a.Message, buttons, (b, _) => a.Result.TrySetResult(b == a.Accept && a.Accept != null));
        return a.Result.Task;
    }

    internal static Task<string> ShowActionSheet(Page page, ActionSheetArguments a)
    {
        var buttons = new[] { a.Destruction }.Concat(a.Buttons ?? Array.Empty<string>()).Append(a.Cancel).Where(b => b != null).ToList();
        Show(page, a.Title, null, buttons, (b, _) => a.Result.TrySetResult(b));
        return a.Result.Task;
    }

    internal static Task<string> ShowPrompt(Page page, PromptArguments a)
    {
        var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
        Show(page, a.Title, a.Message, buttons, (b, text) => a.Result.TrySetResult(b == a.Accept ? text ?? a.InitialValue ?? "" : null));
        return a.Result.Task;
    }

    static void Show(Page page, string title, string message, List<string> buttons, Func<string, string, bool> answer) =>
        Phone.Alerts.Add(new Alert { Page = page, Title = title, Message = message, Buttons = buttons, answer = answer });
}
