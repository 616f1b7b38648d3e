using Microsoft.Maui.Graphics;

namespace LanvoLixApp.Utilities;

/// <summary>
/// Colours and icon of the entry-state line under the hours list, for the current light or dark theme.
/// </summary>
public static class ColorVariables
{
    public static string CalendarActionDateIconString { get; private set; } = "calendar.png";
    public static Color CalendarActionTextColor { get; private set; }
    public static Color CalendarActionSecondaryTextColor { get; private set; }
    public static Color CalendarActionLockedTextColor { get; private set; }
    public static Color CalendarActionLockedSecondaryTextColor { get; private set; }

    public static void Initialize()
    {
        bool dark = Application.Current?.RequestedTheme == AppTheme.Dark;
        CalendarActionTextColor = dark ? Colors.White : Color.FromArgb("#FF202020");
        CalendarActionSecondaryTextColor = Colors.Gray;
        CalendarActionLockedTextColor = Colors.DarkOrange;
        CalendarActionLockedSecondaryTextColor = dark ? Colors.LightGray : Colors.DimGray;
    }
}
