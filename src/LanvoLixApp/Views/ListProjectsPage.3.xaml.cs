#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using LanvoLix.Models;

namespace LanvoLixApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListProjectsPage : LanvoLixApp.UIComponents.LanvoLixBasePage
    {
        /// <summary>
        /// Builds one project row for the list's item template, so a new view tree and name scope
        /// are made per row; sharing either would tie rows together or fail on a repeated name
        /// registration.
        /// </summary>
        private object CreateProjectItemView()
        {
            ContentView itemView = new ContentView();
            // Each row gets its own name scope because names like "Name" and "Description" repeat
            // in every row.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(itemView, nameScope);

            StackLayout projectLayout = new StackLayout();
            projectLayout.VerticalOptions = LayoutOptions.Start;
            // The row background follows selection through the "boolToColor" resource; if that key
            // is found nowhere, GetResource returns null and the binding has no converter.
            projectLayout.SetBinding(
                VisualElement.BackgroundColorProperty,
                new Binding(
                    nameof(ProjectListItem.IsSelected),
                    converter: (IValueConverter)GetResource("boolToColor")
                )
            );

            Label nameLabel = new Label();
            RegisterElementName(nameScope, "Name", nameLabel);
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ProjectListItem.Name)));
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            nameLabel.HorizontalOptions = LayoutOptions.Start;
            nameLabel.VerticalOptions = LayoutOptions.Start;
            projectLayout.Children.Add(nameLabel);

            // Holds the active and in-report texts side by side; the grid itself stays visible,
            // but both its labels hide when the row is not selected.
            Grid projectSettingsGrid = CreateTwoColumnGrid();
            RegisterElementName(nameScope, "GridProjectSettings", projectSettingsGrid);

            Label activeLabel = CreateSelectedOnlyLabel();
            RegisterElementName(nameScope, "LabelActive", activeLabel);
            Grid.SetColumn(activeLabel, 0);
            activeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ProjectListItem.ActiveText)));
            projectSettingsGrid.Children.Add(activeLabel);

            Label displayInReportLabel = CreateSelectedOnlyLabel();
            RegisterElementName(nameScope, "LabelDisplayInReport", displayInReportLabel);
            Grid.SetColumn(displayInReportLabel, 1);
            displayInReportLabel.SetBinding(
                Label.TextProperty,
                new Binding(nameof(ProjectListItem.DisplayInReportsText))
            );
            projectSettingsGrid.Children.Add(displayInReportLabel);
            projectLayout.Children.Add(projectSettingsGrid);

            Grid descriptionGrid = CreateTwoColumnGrid();
            RegisterElementName(nameScope, "GridDescription", descriptionGrid);
            // The grid is hidden along with its labels so an unselected row collapses to just the
            // name and separator.
            descriptionGrid.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(nameof(ProjectListItem.IsSelected))
            );

            Label descriptionCaption = CreateSelectedOnlyLabel();
            Grid.SetColumn(descriptionCaption, 0);
            // Binding to "." with the "L10n" converter and a parameter key looks up localized
            // caption text; the bound item itself is passed to the converter.
            descriptionCaption.SetBinding(
                Label.TextProperty,
                new Binding(
                    ".",
                    BindingMode.OneWay,
                    (IValueConverter)GetResource("L10n"),
                    "DescriptionLabel"
                )
            );
            descriptionGrid.Children.Add(descriptionCaption);

            Label descriptionLabel = CreateSelectedOnlyLabel();
            RegisterElementName(nameScope, "Description", descriptionLabel);
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(
                Label.TextProperty,
                new Binding(nameof(ProjectListItem.Description)) { TargetNullValue = "-" }
            );
            descriptionGrid.Children.Add(descriptionLabel);
            projectLayout.Children.Add(descriptionGrid);

            Label activityRequiredLabel = CreateSelectedOnlyLabel();
            RegisterElementName(nameScope, "LabelActivityRequired", activityRequiredLabel);
            activityRequiredLabel.SetBinding(
                Label.TextProperty,
                new Binding(nameof(ProjectListItem.IsActivityRequiredText))
            );
            projectLayout.Children.Add(activityRequiredLabel);

            Label timeTrackingCodeRequiredLabel = CreateSelectedOnlyLabel();
            RegisterElementName(nameScope, "LabelTimeTrackingCodeRequired", timeTrackingCodeRequiredLabel);
            timeTrackingCodeRequiredLabel.SetBinding(
                Label.TextProperty,
                new Binding(nameof(ProjectListItem.IsTimeTrackingCodeRequiredText))
            );
            projectLayout.Children.Add(timeTrackingCodeRequiredLabel);

            Grid activitiesGrid = CreateTwoColumnGrid();
            RegisterElementName(nameScope, "GridActivities", activitiesGrid);
            activitiesGrid.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(nameof(ProjectListItem.IsSelected))
            );
            // Places the activities block at the end of the row layout, under the
            // required-activity and tracking-code lines.
            activitiesGrid.VerticalOptions = LayoutOptions.End;

            Label activitiesCaption = CreateSelectedOnlyLabel();
            Grid.SetColumn(activitiesCaption, 0);
            activitiesCaption.SetBinding(
                Label.TextProperty,
                new Binding(
                    ".",
                    BindingMode.OneWay,
                    (IValueConverter)GetResource("L10n"),
                    "ActivitiesLabel"
                )
            );
            activitiesGrid.Children.Add(activitiesCaption);

            StackLayout activitiesList = new StackLayout();
            Grid.SetColumn(activitiesList, 1);
            // Zero spacing packs the activity entries tightly under one caption.
            activitiesList.Spacing = 0d;
            activitiesList.SetBinding(
                BindableLayout.ItemsSourceProperty,
                new Binding(nameof(ProjectListItem.Activities))
            );
            // Each activity entry is built by CreateActivityItemView; an empty Activities
            // collection leaves the list with no children and only the caption shows.
            BindableLayout.SetItemTemplate(activitiesList, new DataTemplate(CreateActivityItemView));
            activitiesGrid.Children.Add(activitiesList);
            projectLayout.Children.Add(activitiesGrid);

            LanvoLixApp.UIComponents.LanvoLixViewCell projectCell =
                new LanvoLixApp.UIComponents.LanvoLixViewCell();
            // The row content goes inside a LanvoLixViewCell, and the separator is added
            // outside it, so it is not part of the cell.
            projectCell.SetValue(ContentView.ContentProperty, projectLayout);

            StackLayout outerLayout = new StackLayout();
            outerLayout.Children.Add(projectCell);

            BoxView separator = new BoxView();
            // A one-unit high box across the full width draws the line between rows.
            separator.HeightRequest = 1d;
            separator.SetValue(VisualElement.BackgroundColorProperty, GetResource("SeparatorColor"));
            separator.HorizontalOptions = LayoutOptions.Fill;
            outerLayout.Children.Add(separator);

            itemView.Content = outerLayout;
            return itemView;
        }

        private static Grid CreateTwoColumnGrid()
        {
            Grid grid = new Grid();
            // Star widths of 35 and 65 split the width 35% to 65%; for example, on 400 units the
            // caption column gets 140 and the value column 260.
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(35d, GridUnitType.Star)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(65d, GridUnitType.Star)));
            return grid;
        }

        /// <summary>
        /// The label is shown only while the row's IsSelected is true.
        /// </summary>
        private static Label CreateSelectedOnlyLabel()
        {
            Label label = new Label();
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ProjectListItem.IsSelected)));
            label.HorizontalOptions = LayoutOptions.Start;
            label.VerticalOptions = LayoutOptions.Start;
            return label;
        }

        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // Names the element with its scope name only when no StyleId exists yet, so an
            // existing StyleId is kept.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Looks in the page resources first and then in the application resources, so a page key
        /// hides an app key with the same name; returns null when neither has it.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
