/*
 * Builds in code the view for one parent-project total: a bold header row with the name and total
 * time, and a vertical list of sub-project rows below it. Every binding is by property name
 * against the BindingContext, so the view shows whichever item it is applied to.
 */
using Microsoft.Maui.Controls;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class CompletedPeriodPage : LanvoLixBasePage
{
    /// <summary>
    /// The object return type matches the Func&lt;object&gt; a DataTemplate constructor takes, and
    /// each call builds a new, separate view tree.
    /// </summary>
    private object LoadParentProjectTotalTemplate()
    {
        var nameLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold
        };
        nameLabel.SetBinding(Label.TextProperty, nameof(ParentProjectTotal.DecodedName));

        var totalLabel = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.End,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            WidthRequest = 50d
        };
        totalLabel.SetBinding(Label.TextProperty, nameof(ParentProjectTotal.ProjectTotalTime));

        var subProjectList = new StackLayout
        {
            Orientation = StackOrientation.Vertical
        };
        subProjectList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ParentProjectTotal.SubProjects));
        // Each sub-project row comes from LoadProjectTotalTemplate, and the layout makes one
        // child per item in SubProjects.
        BindableLayout.SetItemTemplate(subProjectList, new DataTemplate(LoadProjectTotalTemplate));

        // The header row sits above the sub-project list.
        return new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Children =
            {
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        nameLabel,
                        totalLabel,
                    }
                },
                subProjectList,
            }
        };
    }
}
