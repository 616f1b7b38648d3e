/*
 * Shows a one-row footer with a localized caption on the left and a total time on the right, which
 * reads 00:00 until SetTime is called.
 */
using LanvoLixApp.Utilities;

namespace LanvoLix;

public class HourListFooterGrid : Grid
{
    private Label hourLabel;

    public HourListFooterGrid()
    {
        var captionLabel = new Label() { FontSize = 14, Text = L10n.Localize("HourFooterText") };
        hourLabel = new Label() { FontSize = 16, Text = "00:00" };
        Padding = new Thickness(0, 5);
        VerticalOptions = LayoutOptions.Fill;
        RowDefinitions = new RowDefinitionCollection
        {
            new RowDefinition { Height = GridLength.Auto }
        };
        // Star widths split the row's width 80:20, so the caption gets four fifths.
        ColumnDefinitions = new ColumnDefinitionCollection()
        {
            new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
        };
        // Add labels to the Grid
        this.Add(new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 0, Children = { captionLabel } }, 0, 0);
        this.Add(hourLabel, 1, 0);
    }

    public void SetTime(TimeCalculation.TimeAmount time)
    {
        // Each part is padded to two digits, so 5 h 3 min reads 05:03; PadLeft never cuts, so 123
        // hours stays 123.
        hourLabel.Text = time.Hours.ToString().PadLeft(2, '0') + ":" + time.Minutes.ToString().PadLeft(2, '0');
    }
}
