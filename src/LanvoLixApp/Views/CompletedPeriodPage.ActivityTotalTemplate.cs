/*
 * Defines how one activity total is drawn in a list: a horizontal row with a fixed dash bullet,
 * the italic activity name, and the italic total time on the right. The name and the total are
 * bound to properties of each item rather than set directly.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class CompletedPeriodPage : LanvoLixBasePage
{
    private static DataTemplate CreateActivityTotalTemplate()
    {
        // The framework calls this factory for each row it creates, so every row gets its own
        // labels instead of sharing them.
        return new DataTemplate(() =>
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var bulletLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = "   - "
            };
            Grid.SetColumn(bulletLabel, 0);
            layout.Children.Add(bulletLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(nameLabel, 1);
            // The nameof path follows a rename of the ActivityTotal property and is resolved
            // against each row's BindingContext.
            nameLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.DecodedName));
            layout.Children.Add(nameLabel);

            // A fixed 50-unit width with end-aligned text keeps the totals in one straight column
            // from row to row.
            var totalLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                WidthRequest = 50d
            };
            totalLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.TotalTime));
            layout.Children.Add(totalLabel);

            return layout;
        });
    }
}
