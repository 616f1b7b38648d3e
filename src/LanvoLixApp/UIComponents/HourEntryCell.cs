/*
 * Builds a list cell for one time entry out of labels bound by property name to the cell's
 * BindingContext. The left column holds a name row, a details row and optional activity, comment
 * and address lines, and the right column holds the formatted amount. All bindings are set in the
 * constructor, so changes in the bound item show without rebuilding the view. Once the cell is
 * loaded, it fetches the organisation settings and may hide the travel and break labels, which is
 * why those two are kept as fields.
 */
#nullable disable
using Microsoft.Maui.Graphics;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using System.Runtime.CompilerServices;

namespace LanvoLixApp.UIComponents;

public class HourEntryCell : ContentView
{
    public HourEntryCell()
    {
        var parentLabel = new Label
        {
            FontSize = FontSizes.Small
        };
        parentLabel.SetBinding(Label.TextProperty, "ParentProjectName");
        parentLabel.SetBinding(Label.IsVisibleProperty, new Binding("ParentProjectName", converter: new TextToBoolConverter()));

        var dashlabel = new Label
        {
            FontSize = FontSizes.Small,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            LineBreakMode = LineBreakMode.WordWrap,
            Text = " - "
        };
        // The dash uses the same ParentProjectName binding and converter as the parent label, so
        // the separator's visibility follows the parent name.
        dashlabel.SetBinding(Label.IsVisibleProperty, new Binding("ParentProjectName", converter: new TextToBoolConverter()));

        var projectLabel = new Label
        {
            FontSize = FontSizes.Small,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            LineBreakMode = LineBreakMode.WordWrap
        };
        projectLabel.SetBinding(Label.TextProperty, "ProjectName");

        var aktivityLbl = new Label
        {
            FontSize = FontSizes.Micro
        };
        aktivityLbl.SetBinding(Label.TextProperty, "FormattedActivity");
        aktivityLbl.SetBinding(Label.IsVisibleProperty, new Binding("FormattedActivity", converter: new TextToBoolConverter()));

        var commentLbl = new Label
        {
            FontSize = FontSizes.Micro,
            FontAttributes = FontAttributes.Italic,
        };
        commentLbl.SetBinding(Label.TextProperty, "Comment");
        commentLbl.SetBinding(Label.IsVisibleProperty, new Binding("Comment", converter: new TextToBoolConverter()));

        var dateLbl = new Label
        {
            FontSize = FontSizes.Micro,
        };
        // Date, hourly rate and amount have no IsVisible binding, so they stay visible for every
        // entry.
        dateLbl.SetBinding(Label.TextProperty, "FormattedDate");

        var timespannLbl = new Label
        {
            FontSize = FontSizes.Micro
        };
        timespannLbl.SetBinding(Label.TextProperty, "FormattedStartEndTime");
        timespannLbl.SetBinding(Label.IsVisibleProperty, new Binding("FormattedStartEndTime", converter: new TextToBoolConverter()));

        breakTimeLabel = new Label
        {
            FontSize = FontSizes.Micro,
        };
        breakTimeLabel.SetBinding(Label.TextProperty, "FormattedBreakTime");
        breakTimeLabel.SetBinding(Label.IsVisibleProperty, new Binding("FormattedBreakTime", converter: new TextToBoolConverter()));

        travelLabel = new Label
        {
            FontSize = FontSizes.Micro,
        };
        travelLabel.SetBinding(Label.TextProperty, "TravelText");
        travelLabel.SetBinding(Label.IsVisibleProperty, new Binding("TravelText", converter: new TextToBoolConverter()));

        var amountLbl = new Label
        {
            FontSize = FontSizes.Medium,
            HorizontalOptions = LayoutOptions.End,
        };
        amountLbl.SetBinding(Label.TextProperty, "FormattedTimeAmount");

        var hourlyRateLbl = new Label
        {
            FontSize = FontSizes.Micro,
        };
        hourlyRateLbl.SetBinding(Label.TextProperty, "HourlyRateName");

        var locationAddress = new Label
        {
            FontSize = FontSizes.Micro,
        };
        locationAddress.SetBinding(Label.TextProperty, "LocationAddress");
        locationAddress.SetBinding(Label.IsVisibleProperty, new Binding("LocationAddress", converter: new TextToBoolConverter()));

        // Date, time span, break, travel and rate labels sit side by side in one horizontal row
        // under the name row.
        var detailsStack = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { dateLbl, timespannLbl, breakTimeLabel ,travelLabel,hourlyRateLbl }
        };

        var nameStack = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { parentLabel,
                        dashlabel,
                        projectLabel }
        };

        // The two star columns split the width 80:20, so a 400-unit width gives 320 to the text
        // stack and 80 to the amount. The inner StackLayout sets no row or column, so it lands in
        // column 0, row 0.
        var headGrid = new Grid
        {
            Padding = new Thickness(0, 5),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
            },
            VerticalOptions = LayoutOptions.Fill,

            Children =
        {
            new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Children =
                {
                    nameStack,
                    detailsStack,
                    aktivityLbl,
                    commentLbl,
                    locationAddress
                }
            }
        }

        };

        amountLbl.HorizontalOptions = LayoutOptions.End;
        // Placed in column 1, row 0, so the amount sits to the right of the text stack, at the
        // column's end.
        headGrid.Add(amountLbl, 1, 0);

        // Set the content of the ContentView
        Content = headGrid;

        // Subscribe to Loaded event
        Loaded += OnLoaded;
        // Runs after Content is assigned, so the theme helper receives the finished grid.
        Content.ApplyThemeColors();
    }

    private bool _initialized;
    /// <summary>
    /// Kept as fields rather than locals because SetupVisibilityBasedOnSetting changes their
    /// visibility after load.
    /// </summary>
    private Label breakTimeLabel;
    private Label travelLabel;

    /// <summary>
    /// Event handlers must return void, hence async void. Doing the fetch on Loaded rather than in
    /// the constructor is needed because a constructor cannot await.
    /// </summary>
    private async void OnLoaded(object sender, EventArgs e)
    {
        await SetupVisibilityBasedOnSetting();
    }

    private async Task SetupVisibilityBasedOnSetting()
    {
        // Fetch Organisation from context
        var org = await ServiceHelper.GetService<OrganisationContext>().GetAsync();
        // Comparing with true means a null organisation or a false flag leaves the label
        // untouched, so only the binding controls its visibility.
        if (org?.HideEntryOfTravelTime == true)
        {
            travelLabel.IsVisible = false;
        }
        // The break label follows the same rule: only an explicit true hides it.
        if(org?.HideBreakTimeRegistration == true)
        {
            breakTimeLabel.IsVisible = false;
        }
    }
}
