/*
 * A small view built in code: a 24-unit icon beside a bold title over a smaller subtitle. Its
 * properties pass straight through to the inner image and labels, so setting one changes the view
 * at once. They are plain properties, not bindable ones, so they are set from code.
 */
using LanvoLixApp.Utilities;

namespace LanvoLixApp.UIComponents;

/// <summary>
/// One line with an icon, a title and a subtitle that tells the state of the selected entry.
/// </summary>
public class CalendarActionView : ContentView
{
    readonly Image icon = new Image { WidthRequest = 24, HeightRequest = 24 };
    readonly Label title = new Label { FontSize = FontSizes.Small, FontAttributes = FontAttributes.Bold };
    readonly Label subtitle = new Label { FontSize = FontSizes.Micro };

    public CalendarActionView()
    {
        Content = new HorizontalStackLayout
        {
            Spacing = 8,
            Children = { icon, new VerticalStackLayout { Children = { title, subtitle } } }
        };
    }

    public string Icon { get => icon.Source?.ToString(); set => icon.Source = value; }
    /// <summary>
    /// Colours only the title; the subtitle takes SecondaryTextColor.
    /// </summary>
    public Color TextColor { get => title.TextColor; set => title.TextColor = value; }
    public Color SecondaryTextColor { get => subtitle.TextColor; set => subtitle.TextColor = value; }
    public string Title { get => title.Text; set => title.Text = value; }
    public string Subtitle { get => subtitle.Text; set => subtitle.Text = value; }
}
