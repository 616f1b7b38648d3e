/*
 * Builds the data template that draws one activity total as a horizontal row. The template's
 * factory runs once for each shown item. Its two bound labels read DecodedName and TotalTime from
 * the ActivityTotal that is that row's binding context.
 */
using System;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using LanvoLixApp.Model;
using Microsoft.Maui.Storage;
using Sentry;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    // Row template for a single activity total: a dash, the activity name and its total time.
    private static DataTemplate CreateActivityTotalTemplate()
    {
        // The factory lambda builds new labels for each item, so no view is shared between rows.
        return new DataTemplate(() =>
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var dashLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetColumn(dashLabel, 0);
            // This text is fixed rather than bound, so every row starts with the same indented
            // dash.
            dashLabel.Text = "   - ";
            row.Children.Add(dashLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.DecodedName));
            row.Children.Add(nameLabel);

            // The fixed 50-unit width and end-aligned text right-align the total inside its own
            // label.
            var totalLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                WidthRequest = 50d
            };
            totalLabel.SetBinding(Label.TextProperty, nameof(ActivityTotal.TotalTime));
            row.Children.Add(totalLabel);

            return row;
        });
    }

}
