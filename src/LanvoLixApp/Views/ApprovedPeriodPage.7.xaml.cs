using System;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using LanvoLixApp.Model;
using LanvoLixApp.Views.View_Models;
using LanvoLixApp.Views.Validators;
using LanvoLixApp.BusinessObjects.Client_Objects;
using Microsoft.Maui.Storage;
using Sentry;
using LanvoLixApp.ClientCore.Services;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    // Row template for a single activity total: a dash, the activity name and its total time.
    private static DataTemplate CreateActivityTotalTemplate()
    {
        // The factory runs once per displayed item, so every row gets its own labels bound to that
        // item's ActivityTotal.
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

            // A fixed 50-unit width with end-aligned text keeps totals right-aligned in the same
            // column on every row.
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

    private void OnExpandCollapseClicked(object sender, TappedEventArgs e)
    {
        // Only a label bound to an ActivityTotal changes expansion state; any other tap just flips
        // the icon.
        if (sender is Label label && label.BindingContext is ActivityTotal activityGroup)
        {
            if (selectedActivities == null)
            {
                selectedActivities = new HashSet<ActivityTotal>();
            }

            var iconLabel = (e.Parameter as Label);
            // Membership in selectedActivities marks a group as expanded, so each tap toggles it
            // and the icon follows.
            if (selectedActivities.Contains(activityGroup))
            {
                selectedActivities.Remove(activityGroup);
                iconLabel.Text = "\ue0dc"; // Expand icon
            }
            else
            {
                selectedActivities.Add(activityGroup);
                iconLabel.Text = "\ue709"; // Collapse icon
            }

            // Update the activity collection view's ItemsSource
            ActivityCollectionView.ItemsSource = ActivityTotals.ToList();
        }
        else
        {
            if (e.Parameter is Label lbl)
            {
                // Only the two known glyphs are swapped; any other text is left as it is.
                if (lbl.Text == "\ue0dc")
                {
                    lbl.Text = "\ue709"; // Collapse icon
                }
                else if (lbl.Text == "\ue709")
                {
                    lbl.Text = "\ue0dc"; // Expand icon
                }
            }

            // ToList hands the view a new list instance, so it rebuilds its rows.
            ActivityCollectionView.ItemsSource = ActivityTotals.ToList();
        }
    }
}
