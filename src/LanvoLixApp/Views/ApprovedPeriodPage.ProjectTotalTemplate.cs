/*
 * Builds the view for one project's totals: a horizontal header with a dash, the project's decoded
 * name and its total time, then a vertical list with one row per activity. All bindings use bare
 * property paths, so the returned layout shows data only once its inherited BindingContext is a
 * ProjectTotal.
 */
namespace LanvoLixApp.Views;

using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    private StackLayout CreateProjectTotalTemplate()
    {
        var projectLayout = new StackLayout { Orientation = StackOrientation.Vertical };

        var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

        var dashLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            Text = " - ",
        };
        Grid.SetColumn(dashLabel, 0);
        headerLayout.Children.Add(dashLabel);

        var nameLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
        };
        Grid.SetColumn(nameLabel, 1);
        nameLabel.SetBinding(Label.TextProperty, nameof(ProjectTotal.DecodedName));
        headerLayout.Children.Add(nameLabel);

        // The fixed 50-unit width and end alignment keep totals the same width and right-aligned,
        // so values from separate headers line up.
        var totalLabel = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            WidthRequest = 50d,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
        };
        totalLabel.SetBinding(Label.TextProperty, nameof(ProjectTotal.ProjectTotalTime));
        headerLayout.Children.Add(totalLabel);

        // The header goes in before the activities, so it sits above them in the vertical stack.
        projectLayout.Children.Add(headerLayout);

        var activitiesLayout = new StackLayout { Orientation = StackOrientation.Vertical };
        // BindableLayout creates one child from the item template for each element of Activities.
        activitiesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ProjectTotal.Activities));
        BindableLayout.SetItemTemplate(activitiesLayout, CreateActivityTotalTemplate());
        projectLayout.Children.Add(activitiesLayout);

        return projectLayout;
    }
}
