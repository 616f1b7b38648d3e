/*
 * Builds the view tree for one project total: a header row showing a separator, the project's name
 * and its total time, and below it a list holding one entry per activity. The labels and the list
 * are bound through binding paths named after ProjectTotal members, so they resolve against
 * whatever binding context the returned layout inherits.
 */
using Microsoft.Maui.Controls;
using LanvoLixApp.Model;

namespace LanvoLixApp.Views
{
    public partial class CompletedPeriodPage : global::LanvoLixApp.UIComponents.LanvoLixBasePage
    {
        /// <summary>
        /// Each call creates a fresh, unshared tree, so every item it is used for gets its own
        /// labels and bindings.
        /// </summary>
        private object LoadProjectTotalTemplate()
        {
            // The outer vertical stack puts the header above the activity list.
            var projectTotalLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            // Items in the header row appear left to right in the order they are added.
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var separatorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = " - "
            };
            Grid.SetColumn(separatorLabel, 0);
            separatorLabel.FontSize = Device.GetNamedSize(NamedSize.Small, separatorLabel.GetType());
            headerLayout.Children.Add(separatorLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, nameLabel.GetType());
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ProjectTotal.DecodedName)));
            headerLayout.Children.Add(nameLabel);

            // The fixed 50-unit width and end alignment keep time values right-aligned in a column
            // of equal width.
            var totalTimeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 50d
            };
            totalTimeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, totalTimeLabel.GetType());
            totalTimeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ProjectTotal.ProjectTotalTime)));
            headerLayout.Children.Add(totalTimeLabel);

            projectTotalLayout.Children.Add(headerLayout);

            // Each activity is rendered by CreateActivityTotalTemplate. An empty Activities list
            // shows nothing below the header.
            var activitiesLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            activitiesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(ProjectTotal.Activities)));
            // Each activity in the bound list is shown with a template built once here and reused
            // for all of them.
            BindableLayout.SetItemTemplate(activitiesLayout, CreateActivityTotalTemplate());
            projectTotalLayout.Children.Add(activitiesLayout);

            return projectTotalLayout;
        }
    }
}
