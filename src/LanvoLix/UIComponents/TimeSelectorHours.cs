/*
 * Free-text hours entry under a localized caption, filled with a decimal and read back as raw
 * text.
 */
using LanvoLix.MAUI.App.Utilities;

namespace LanvoLix.UIComponents;

public class TimeSelectorHours : ContentView
{
    private Entry hoursInput;

    public TimeSelectorHours(bool hideMinutes = false)
    {
        hoursInput = new Entry{ VerticalOptions = LayoutOptions.Center };

        var stackLayout = new StackLayout();
        stackLayout.Children.Add(new Label
        {
            HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterHours"), TextColor = Colors.Black
        });
        stackLayout.Children.Add(hoursInput);

        Content = stackLayout;
        ThemeHelper.ApplyThemeColors(this.Content);
    }

    public void SelectValues(decimal hours)
    {
        // Always shows two decimals, so 7.5 shows as 7.50, using the current culture's separator,
        // which may be a comma.
        hoursInput.Text = hours.ToString("0.00");
    }
    
    public string GetSelectedHours()
    {
        // Returns the text as typed; it is not parsed or checked here.
        return hoursInput.Text;
    }
}
