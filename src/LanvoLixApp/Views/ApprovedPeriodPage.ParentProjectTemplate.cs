using Microsoft.Maui;
using Microsoft.Maui.Controls;
using LanvoLixApp.Model;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : global::LanvoLixApp.UIComponents.LanvoLixBasePage
{
    // Builds one entry for a ParentProjectTotal: the project's name and total on the left,
    // and its sub-projects laid out horizontally beside them.
    private View CreateParentProjectTemplateContent()
    {
        var nameLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
        };
        // Bindings use the path name only, so they resolve against whatever BindingContext the
        // entry receives; a renamed property fails silently with an empty label.
        nameLabel.SetBinding(Label.TextProperty, nameof(ParentProjectTotal.DecodedName));

        var totalLabel = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            WidthRequest = 50d,
        };
        totalLabel.SetBinding(Label.TextProperty, nameof(ParentProjectTotal.ProjectTotalTime));

        var headerLayout = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
        };
        headerLayout.Children.Add(nameLabel);
        headerLayout.Children.Add(totalLabel);

        var subProjectsLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
        };
        subProjectsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ParentProjectTotal.SubProjects));
        // Each sub-project item is built by CreateProjectTotalTemplate; the layout
        // regenerates its children whenever the bound SubProjects collection is replaced or, if
        // observable, changed. An empty or null collection yields no children.
        BindableLayout.SetItemTemplate(subProjectsLayout, new DataTemplate(CreateProjectTotalTemplate));

        var rootLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
        };
        rootLayout.Children.Add(headerLayout);
        rootLayout.Children.Add(subProjectsLayout);
        return rootLayout;
    }
}
