/*
 * Builds the page's whole layout in code and wires a single-selection user list and three buttons
 * to their selection and click handlers.
 */
using LanvoLix.Models;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using LanvoLixApp.Model;
using System.Diagnostics;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    /// <summary>
    /// These fields start as null and are assigned only in InitializeComponent, so they are null
    /// until it runs.
    /// </summary>
    Label LabelPeriod = null!;
    CollectionView UsersForApproval = null!;
    Label LabelUserName = null!;
    Label LabelTotalText = null!;
    Label LabelProjectTotalTime = null!;
    Grid ButtonGrid = null!;
    Button ApproveUserButton = null!;
    Button ModifyHours = null!;
    Button Back = null!;

    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "boolToColor", new BoolToColorConverter() }
        };
        NavigationPage.SetTitleView(this, new PageTitle());

        var l10n = (IValueConverter)Application.Current!.Resources["L10n"];
        var buttonStyle = (Style)Application.Current!.Resources["ButtonStyle"];

        var root = new Grid
        {
            Padding = new Thickness(10),
            BackgroundColor = Colors.White,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        var titleLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        titleLabel.SetBinding(Label.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "ApproveHours"));
        root.Add(titleLabel, 0, 0);

        LabelPeriod = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.Center
        };
        root.Add(LabelPeriod, 0, 1);

        var separator = new BoxView
        {
            Color = Colors.Gray,
            HeightRequest = 1
        };
        root.Add(separator, 0, 2);

        UsersForApproval = new CollectionView
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            SelectionMode = SelectionMode.Single
        };
        UsersForApproval.SelectionChanged += UsersForApproval_SelectionChanged;
        UsersForApproval.SetBinding(SelectableItemsView.SelectedItemProperty,
            new Binding("SelectedItem", BindingMode.TwoWay));

        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(56, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(20, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(24, GridUnitType.Star))
            }
        };

        LabelUserName = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            TextColor = Colors.DarkGray,
            HorizontalOptions = LayoutOptions.Start,
            VerticalTextAlignment = TextAlignment.Center
        };
        LabelUserName.SetBinding(Label.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "NameHeader"));
        headerGrid.Add(LabelUserName, 0, 0);

        LabelTotalText = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            TextColor = Colors.DarkGray,
            HorizontalTextAlignment = TextAlignment.End,
            VerticalTextAlignment = TextAlignment.Center
        };
        LabelTotalText.SetBinding(Label.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "Total"));
        headerGrid.Add(LabelTotalText, 1, 0);

        LabelProjectTotalTime = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            TextColor = Colors.DarkGray,
            HorizontalTextAlignment = TextAlignment.End,
            VerticalTextAlignment = TextAlignment.Center
        };
        LabelProjectTotalTime.SetBinding(Label.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "Approved"));
        headerGrid.Add(LabelProjectTotalTime, 2, 0);

        UsersForApproval.Header = new StackLayout { Children = { headerGrid } };
        UsersForApproval.ItemTemplate = new DataTemplate(LoadUserItemTemplate);
        root.Add(UsersForApproval, 0, 3);

        ButtonGrid = new Grid
        {
            VerticalOptions = LayoutOptions.End,
            RowDefinitions = { new RowDefinition(GridLength.Auto) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        ApproveUserButton = new Button
        {
            Margin = new Thickness(0, 0, 5, 0),
            Style = buttonStyle,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Fill
        };
        ApproveUserButton.Clicked += ApproveUserButton_Clicked;
        ApproveUserButton.SetBinding(Button.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "Approve"));
        ButtonGrid.Add(ApproveUserButton, 0, 0);

        ModifyHours = new Button
        {
            Margin = new Thickness(5, 0, 0, 0)
        };
        ModifyHours.Clicked += ModifyHours_Clicked;
        ModifyHours.SetBinding(Button.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "UpdateHours"));
        ModifyHours.Style = buttonStyle;
        ButtonGrid.Add(ModifyHours, 1, 0);

        root.Add(ButtonGrid, 0, 4);

        Back = new Button
        {
            Margin = new Thickness(0, 10, 0, 0),
            Style = buttonStyle,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Fill
        };
        Back.Clicked += Back_Clicked;
        Back.SetBinding(Button.TextProperty,
            new Binding(".", converter: l10n, converterParameter: "BackToPeriods"));
        root.Add(Back, 0, 5);

        Content = root;
    }
}
