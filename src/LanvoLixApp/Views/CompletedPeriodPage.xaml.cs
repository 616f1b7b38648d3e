/*
 * Lists the user's periods from CompletePeriodService, newest first, and lets the user pick one
 * and then complete it or reopen it with a button. InitializeComponent builds the whole layout in
 * code: a title, a separator, a CollectionView whose header holds three column labels, and the
 * action button. OnAppearing and each button action reload the list through GetPeriods. Selection
 * is tracked by hand, so only one list item has IsSelected set at a time.
 */
using System.Diagnostics.CodeAnalysis;
using LanvoLix.Models;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using LanvoLix;
using LanvoLix.Services;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CompletedPeriodPage : LanvoLixBasePage
{
    private CollectionView CompletedPeriods;
    private Label CompletedText;
    private Label PeriodText;
    private Label LabelTotalText;
    private Button CompleteButton;
    /// <summary>
    /// The row last marked IsSelected, kept so its flag can be cleared when another row is chosen.
    /// </summary>
    private CompletedPeriodListItem lastItemSelected;

    /// <summary>
    /// Reloads the user's periods every time the page appears.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await GetPeriods();
    }

    private async Task GetPeriods()
    {
        // A null TotalHours stays null instead of becoming text.
        var periods = (await new CompletePeriodService().GetPeriodList()).Select(p => new CompletedPeriodListItem
        {
            Id = p.Id,
            PeriodId = p.PeriodId,
            Comment = p.Comment,
            StartDate = p.StartDate,
            EndDate = p.EndDate,
            TotalHours = p.TotalHours?.ToString(),
            ParentProjects = p.ParentProjects,
            Projects = p.Projects,
            Completed = p.IsPeriodCompleted
        }).OrderByDescending(i => i.StartDate);

        // The new collection holds new item objects, so the old tracked row is dropped rather than
        // left to be reset later.
        lastItemSelected = null;
        CompletedPeriods.ItemsSource = new ObservableCollection<CompletedPeriodListItem>(periods);
    }

    /// <summary>
    /// The attribute tells nullable analysis that these five fields are assigned here, so their
    /// non-null declarations raise no warning.
    /// </summary>
    [MemberNotNull(nameof(CompletedPeriods), nameof(CompletedText), nameof(PeriodText), nameof(LabelTotalText), nameof(CompleteButton))]
    private void InitializeComponent()
    {
        var localizer = FindAppResource("L10n") as IValueConverter;

        Resources = new ResourceDictionary();
        Resources.Add("boolToColor", new BoolToColorConverter());
        NavigationPage.SetTitleView(this, new PageTitle());

        var titleLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        titleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: localizer, converterParameter: "MarkPeriodAsCompleted"));
        Grid.SetRow(titleLabel, 0);

        var separator = new BoxView
        {
            Color = Colors.Gray,
            HeightRequest = 1
        };
        Grid.SetRow(separator, 1);

        CompletedText = CreateHeaderLabel(localizer, "Completed", 0, TextAlignment.End);
        PeriodText = CreateHeaderLabel(localizer, "Period", 1, TextAlignment.Center);
        LabelTotalText = CreateHeaderLabel(localizer, "Total", 2, TextAlignment.End);

        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(20, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(56, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(24, GridUnitType.Star))
            }
        };
        headerGrid.Children.Add(CompletedText);
        headerGrid.Children.Add(PeriodText);
        headerGrid.Children.Add(LabelTotalText);

        var header = new StackLayout();
        header.Children.Add(headerGrid);

        CompletedPeriods = new CollectionView
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            SelectionMode = SelectionMode.Single,
            Header = header,
            ItemTemplate = new DataTemplate(LoadCompletedPeriodTemplate)
        };
        CompletedPeriods.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
        CompletedPeriods.SelectionChanged += CompletedPeriods_SelectionChanged;
        Grid.SetRow(CompletedPeriods, 2);

        CompleteButton = new Button
        {
            Style = FindAppResource("ButtonStyle") as Style,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Fill
        };
        CompleteButton.SetBinding(Button.TextProperty, new Binding(".", converter: localizer, converterParameter: "CompletePeriod"));
        CompleteButton.Clicked += CompleteButton_Clicked;
        Grid.SetRow(CompleteButton, 3);

        var layout = new Grid
        {
            Padding = new Thickness(10),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        layout.Children.Add(titleLabel);
        layout.Children.Add(separator);
        layout.Children.Add(CompletedPeriods);
        layout.Children.Add(CompleteButton);

        Content = layout;
    }

    /// <summary>
    /// The column is 0, 1 or 2 in the header grid, whose star widths of 20, 56 and 24 split the row
    /// into 20%, 56% and 24%.
    /// </summary>
    private static Label CreateHeaderLabel(IValueConverter? localizer, string textKey, int column, TextAlignment horizontalAlignment)
    {
        var label = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            TextColor = Colors.DarkGray,
            HorizontalTextAlignment = horizontalAlignment,
            VerticalTextAlignment = TextAlignment.Center
        };
        label.SetBinding(Label.TextProperty, new Binding(".", converter: localizer, converterParameter: textKey));
        Grid.SetColumn(label, column);
        return label;
    }

    private static object? FindAppResource(string key)
    {
        // Returns null when there is no current application or the key is absent, and callers then
        // get no converter or style.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            return value;

        return null;
    }

    private async void CompleteButton_Clicked(object? sender, EventArgs e)
    {
        // Completes the selected period, or reopens it when it is already completed.
        if (CompletedPeriods.SelectedItem is CompletedPeriodListItem selectedItem)
        {
            var service = new CompletePeriodService();
            // The service is called with PeriodId, not the row's Id.
            if (selectedItem.Completed)
                await service.UnComplete(selectedItem.PeriodId);
            else
                await service.Complete(selectedItem.PeriodId);

            // The list is reloaded so the row's Completed state matches the server, and this also
            // clears the selection tracking.
            await GetPeriods();
        }
        else
        {
            await DisplayAlert(L10n.Localize("MarkPeriodAsCompleted"), L10n.Localize("ValidatePeriod"), "OK");
        }
    }

    void CompletedPeriods_SelectionChanged(object? sender, Microsoft.Maui.Controls.SelectionChangedEventArgs e)
    {
        // An empty selection, or one that is not a CompletedPeriodListItem, leaves every
        // IsSelected flag unchanged.
        if (e.CurrentSelection.FirstOrDefault() == null)
            return;

        var selectedPeriod = e.CurrentSelection.FirstOrDefault() as CompletedPeriodListItem;

        if (selectedPeriod == null)
            return;

        // Only the selected row shows its project totals.
        if (lastItemSelected != null && lastItemSelected != selectedPeriod)
            lastItemSelected.IsSelected = false;

        selectedPeriod.IsSelected = true;
        lastItemSelected = selectedPeriod;
    }
}
