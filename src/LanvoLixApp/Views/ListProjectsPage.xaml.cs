/*
 * Shows the organisation's projects in a list that is built in code, and lets the user add, update
 * or delete a project or manage its activities. Projects are loaded from ProjectService when the
 * page appears and whenever a PoppedMessage arrives. They are sorted by name and bound as a fresh
 * ObservableCollection. Tapping a row sets its IsSelected flag, which expands that row's details
 * through bindings. Admins may act on any project. Accounts whose role is "User" may act only on
 * projects whose CreatedByUserId matches the "UserId" preference. The org-level restriction can
 * also disable all four buttons.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Options;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Security;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvoLix;
using Microsoft.Maui.Controls.Internals;

namespace LanvoLixApp.Views
{
    public partial class ListProjectsPage : LanvoLixBasePage
    {
        /// <summary>
        /// Remembers the item whose IsSelected flag was last set, so the flag can be cleared when
        /// another row is chosen. It is reset to null when the list is reloaded from the selection
        /// handler.
        /// </summary>
        ProjectListItem lastItemSelected;
        /// <summary>
        /// These controls are created by InitializeComponent, so they are null until it has run.
        /// </summary>
        CollectionView Projects;
        Grid ButtonGrid;
        Button DeleteProject, ModifyProject, AddProject, ManageActivities;

        public ListProjectsPage()
        {
            // Must run before the iOS tweak below, because ManageActivities only exists once the
            // layout has been built.
            InitializeComponent();

            if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                if (!LanvoLixApp.Utilities.Utilities.IsASmallDevice())
                {
                    // Only on iOS devices that are not small, this gives the bottom button a
                    // 30-unit bottom margin.
                    ManageActivities.Margin = new Thickness(6, 6, 6, 30);
                }
            }
            // Any PoppedMessage reloads the list, for example after a modal project or activity
            // page closes.
            WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) => await RefreshList());
            // The list's SelectedItem is bound two-way to the view model's "SelectedItem"
            // property.
            BindingContext = new ListProjectsViewModel();
        }

        /// <summary>
        /// The access check is awaited before the projects are loaded, so the buttons are disabled
        /// before the rows show.
        /// </summary>
        protected async override void OnAppearing()
        {         
            base.OnAppearing();
            await RestrictProjectManagementAccess();
            await GetProjects();
        }

        private async Task RestrictProjectManagementAccess()
        {
            var org = await OrgCtx.GetAsync();
            // Buttons are restricted only when both hold: the org flag OnlyOrgAdminManageProject
            // is true and the user is not an org admin. For example, a flag of true with a
            // non-admin user disables them, while an admin user leaves them enabled.
            bool projectManagementRestricted = !await IsOrgAdminRole() && org.OnlyOrgAdminManageProject;
            if (projectManagementRestricted)
            {
                // Nothing in this page sets these buttons back to enabled, so they stay disabled
                // for the page's lifetime.
                DeleteProject.IsEnabled = false;
                ModifyProject.IsEnabled = false;
                AddProject.IsEnabled = false;
                ManageActivities.IsEnabled = false;
            }
        }

        private async Task GetProjects()
        {
            List<Project2> projectItems = await new ProjectService().GetProjects2();
            if (projectItems != null)
            {
                // Copies each Project2 into a new ProjectListItem, so every reload produces items
                // whose IsSelected is unset. The OrderBy is deferred and only runs when the
                // foreach below enumerates it.
                var items = projectItems.Select(p => new ProjectListItem()
                {
                    Id = p.Id,
                    OrganisationId = p.OrganisationId,
                    Description = p.Description,
                    Active = p.Active,
                    DisplayInReports = p.DisplayInReports,
                    Name = p.Name,
                    Activities = p.Activities,
                    IsActivityRequired = p.IsActivityRequired,
                    IsTimeTrackingCodeRequired = p.IsTimeTrackingCodeRequired,
                    CreatedByUserId = p.CreatedByUserId
                }).OrderBy(p => p.Name);

                ObservableCollection<ProjectListItem> projectNamesCollection = new ObservableCollection<ProjectListItem>();
                foreach (ProjectListItem projectListItem in items)
                {
                    projectNamesCollection.Add(projectListItem);
                }
                // The list is replaced unless the service returns null; an empty list clears it.
                Projects!.ItemsSource = projectNamesCollection;
                // Clearing the selection raises SelectionChanged with a null item, which the
                // handler ignores.
                Projects.SelectedItem = null;
            }
        }

        /// <summary>
        /// This public entry point is used by the PoppedMessage handler.
        /// </summary>
        public async Task RefreshList()
        {
            await GetProjects();
        }

        private void AddProject_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited; the list refreshes later through the PoppedMessage
            // registration.
            Navigation.PushModalAsync(new LanvoLixNavigationPage(new ProjectPage()));
        }

        private async void ModifyProject_Clicked(object sender, EventArgs e)
        {
            await EditProject();
        }

        private async void DeleteProject_Clicked(object sender, EventArgs e)
        {
            await RemoveProject();
        }


        /// <summary>
        /// With a selected project, admins open its activities directly and other users go through
        /// the creator check. With no selection, the activities page opens without a project and no
        /// role check is made here.
        /// </summary>
        private async void ManageActivities_Clicked(object sender, EventArgs e)
        {
            if (Projects!.SelectedItem != null)
            {
                if (await IsAdminRole())
                {
                    await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ListActivitiesPage((ProjectListItem)Projects!.SelectedItem)));
                }
                else
                {
                    CheckAllowedUserManageActivities();
                }
            }
            else
            {
                await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ListActivitiesPage()));
            }
        }

        /// <summary>
        /// Allows managing activities only when the stored role is "User" and the project's creator
        /// matches the "UserId" preference. The preference falls back to "" when it is missing.
        /// Every other case shows the not-allowed alert.
        /// </summary>
        private void CheckAllowedUserManageActivities()
        {
            ProjectListItem project = Projects!.SelectedItem as ProjectListItem;
            string? userId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");

            if (IsUserRole())
            {
                if (project?.CreatedByUserId == userId)
                {
                    // Navigation and alerts in this method are not awaited, because the method is
                    // synchronous.
                    Navigation.PushModalAsync(new LanvoLixNavigationPage(new ListActivitiesPage((ProjectListItem)Projects!.SelectedItem)));
                }
                else
                {
                    DisplayAlert(L10n.Localize("ManageActivitiesForProject"), L10n.Localize("NotAllowedToManageActivities"), "OK");
                }
            }
            else
            {
                DisplayAlert(L10n.Localize("ManageActivitiesForProject"), L10n.Localize("NotAllowedToManageActivities"), "OK");
            }
        }


        /// <summary>
        /// Same role rules as managing activities, but a selection is required here; without one,
        /// the user is told to select a project.
        /// </summary>
        private async Task EditProject()
        {
            if (Projects!.SelectedItem != null)
            {
                if (await IsAdminRole())
                {
                    await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ProjectPage((ProjectListItem)Projects!.SelectedItem)));
                }
                else
                {
                    await CheckAllowedUserEditProject();
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustSelectProject"), "OK");
            }
        }

        /// <summary>
        /// Awaitable form of the creator check used for updates. A null project gives a null
        /// creator, which never equals the preference string, so it falls through to the
        /// not-allowed alert.
        /// </summary>
        private async Task CheckAllowedUserEditProject()
        {
            ProjectListItem project = Projects!.SelectedItem as ProjectListItem;
            string? userId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");

            if (IsUserRole())
            {
                if (project?.CreatedByUserId == userId)
                {
                    await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ProjectPage((ProjectListItem)Projects!.SelectedItem)));
                }
                else
                {
                    await DisplayAlert(L10n.Localize("Update"), L10n.Localize("NotAllowedToUpdateProject"), "OK");
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("NotAllowedToUpdateProject"), "OK");
            }
        }


        /// <summary>
        /// The selected item is captured before any await, so the same project is used even if the
        /// selection changes while the role check runs.
        /// </summary>
        private async Task RemoveProject()
        {
            if (Projects!.SelectedItem != null)
            {
                ProjectListItem project = (ProjectListItem)Projects!.SelectedItem;
                if (await IsAdminRole())
                {
                    await RemoveSelectedProject(project);
                }
                else
                {
                    string? userId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");
                    // A non-admin may delete only when the role is "User" and they created the
                    // project; for example, a creator "42" with UserId "42" passes.
                    if (IsUserRole() && project.CreatedByUserId == userId)
                    {
                        await RemoveSelectedProject(project);
                    }
                    else
                    {
                        await DisplayAlert(L10n.Localize("DeleteProject"), L10n.Localize("NotAllowedToDeleteProject"), "OK");
                    }
                }

            }
            else
            {
                await DisplayAlert(L10n.Localize("DeleteProject"), L10n.Localize("MustSelectProject"), "OK");
            }
        }

        /// <summary>
        /// Asks for confirmation with the project name inserted into the localized message. Only a
        /// "Yes" answer calls the service. Success reloads the list; failure shows the service's
        /// message.
        /// </summary>
        private async Task RemoveSelectedProject(ProjectListItem project)
        {
            if (await DisplayAlert(L10n.Localize("DeleteProject"), string.Format(L10n.Localize("DeleteProjectConfirmation"), project.Name), L10n.Localize("Yes"), L10n.Localize("No")))
            {
                LanvoLixApp.Services.ServiceReturnMessage result = await new ProjectService().DeleteProject(project.Id);

                if (result.Success)
                {
                    await GetProjects();
                }
                else
                {
                    await DisplayAlert(L10n.Localize("DeleteProject"), result.Message, "Ok");
                }
            }
        }
        /// <summary>
        /// Waits synchronously on the stored account and compares its Role to the exact,
        /// case-sensitive string "User".
        /// </summary>
        private bool IsUserRole()
        {
            if (SecureStorageAccountStore.GetAccountAsync().Result.Role == "User")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Selecting an item that is already flagged reloads the list, which replaces every item
        /// with an unflagged copy and clears the selection, so all rows collapse. Otherwise the new
        /// item is flagged and the previous one is unflagged, so at most one row shows its details.
        /// </summary>
        private async void Projects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProjectListItem project = (ProjectListItem)Projects!.SelectedItem;
            if (project == null)
            {
                return;
            }
            if (project.IsSelected)
            {
                await GetProjects();
                lastItemSelected = null;
            }
            else
            {
                project.IsSelected = true;
                if (lastItemSelected != null)
                {
                    lastItemSelected.IsSelected = false;
                }
                lastItemSelected = project;
            }
        }

        /// <summary>
        /// Builds the page in code as a five-row grid: the title, a one-unit separator, the project
        /// list taking the remaining height, a three-equal-column row with Delete, Update and Add,
        /// and the full-width Manage Activities button. Page Resources are replaced with a
        /// dictionary holding only "boolToColor", so "L10n", "ButtonStyle" and the item templates'
        /// other keys come from the application resources. Each Localized binding binds to the
        /// page's BindingContext and passes the key as the converter parameter, so the L10n
        /// converter supplies the text.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "boolToColor", new BoolToColorConverter() }
            };
            NavigationPage.SetTitleView(this, new PageTitle());

            object GetResource(string key) =>
                Resources.TryGetValue(key, out object? value) ? value : Application.Current!.Resources[key];

            IValueConverter l10n = (IValueConverter)GetResource("L10n");
            Style buttonStyle = (Style)GetResource("ButtonStyle");

            Binding Localized(string key) => new Binding(".", converter: l10n, converterParameter: key);

            Grid rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };

            Label titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, Localized("ManageProjects"));
            rootGrid.Children.Add(titleLabel);

            BoxView separator = new BoxView
            {
                Color = Colors.Gray,
                HeightRequest = 1
            };
            Grid.SetRow(separator, 1);
            rootGrid.Children.Add(separator);

            Projects = new CollectionView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(CreateProjectItemView)
            };
            Grid.SetRow(Projects, 2);
            Projects.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            Projects.SelectionChanged += Projects_SelectionChanged;
            rootGrid.Children.Add(Projects);

            ButtonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto)
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            Grid.SetRow(ButtonGrid, 3);

            DeleteProject = new Button { Style = buttonStyle };
            DeleteProject.Clicked += DeleteProject_Clicked;
            Grid.SetColumn(DeleteProject, 0);
            Grid.SetRow(DeleteProject, 0);
            DeleteProject.SetBinding(Button.TextProperty, Localized("DeleteButton"));
            ButtonGrid.Children.Add(DeleteProject);

            ModifyProject = new Button { Style = buttonStyle };
            ModifyProject.Clicked += ModifyProject_Clicked;
            Grid.SetColumn(ModifyProject, 1);
            Grid.SetRow(ModifyProject, 0);
            ModifyProject.SetBinding(Button.TextProperty, Localized("UpdateButton"));
            ButtonGrid.Children.Add(ModifyProject);

            AddProject = new Button { Style = buttonStyle };
            AddProject.Clicked += AddProject_Clicked;
            Grid.SetColumn(AddProject, 2);
            Grid.SetRow(AddProject, 0);
            AddProject.SetBinding(Button.TextProperty, Localized("AddButton"));
            ButtonGrid.Children.Add(AddProject);

            rootGrid.Children.Add(ButtonGrid);

            ManageActivities = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                Style = buttonStyle,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(ManageActivities, 4);
            ManageActivities.Clicked += ManageActivities_Clicked;
            ManageActivities.SetBinding(Button.TextProperty, Localized("ManageActivitiesForProject"));
            rootGrid.Children.Add(ManageActivities);

            Content = rootGrid;
        }

        /// <summary>
        /// Builds one row of the list. The project name is always shown. The settings, description,
        /// required flags and activities are bound to IsSelected, so they only appear for the
        /// selected row. The background colour comes from IsSelected through the boolToColor
        /// converter that InitializeComponent adds. The row sits inside a LanvoLixViewCell,
        /// followed by a one-unit separator.
        /// </summary>
        private object CreateProjectItemView()
        {
            ContentView itemView = new ContentView();
            // Each row gets its own name scope, so names such as "Name" can be registered once per
            // row without clashing between rows.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(itemView, nameScope);

            StackLayout projectLayout = new StackLayout();
            projectLayout.VerticalOptions = LayoutOptions.Start;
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

            // Active and display-in-reports texts sit side by side in the 35/65 grid; the labels
            // themselves are hidden unless the row is selected.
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
            // The grid and its labels are both bound to IsSelected, so the caption and value hide
            // together.
            descriptionGrid.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(nameof(ProjectListItem.IsSelected))
            );

            Label descriptionCaption = CreateSelectedOnlyLabel();
            Grid.SetColumn(descriptionCaption, 0);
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
            // TargetNullValue shows "-" only when Description is null; an empty description still
            // shows as blank.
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
            // Pins the activities block to the bottom of its space within the row.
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
            activitiesList.Spacing = 0d;
            // Creates one child per entry in the project's Activities through the activity item
            // template; no binding on this list hides it by itself.
            activitiesList.SetBinding(
                BindableLayout.ItemsSourceProperty,
                new Binding(nameof(ProjectListItem.Activities))
            );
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
            separator.HeightRequest = 1d;
            // "SeparatorColor" is looked up in the page resources, then in the application
            // resources; if it is found in neither, null is applied.
            separator.SetValue(VisualElement.BackgroundColorProperty, GetResource("SeparatorColor"));
            separator.HorizontalOptions = LayoutOptions.Fill;
            outerLayout.Children.Add(separator);

            itemView.Content = outerLayout;
            return itemView;
        }

        /// <summary>
        /// Splits the width 35:65 by star sizing; for example, 300 units of width give columns of
        /// 105 and 195.
        /// </summary>
        private static Grid CreateTwoColumnGrid()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(35d, GridUnitType.Star)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(65d, GridUnitType.Star)));
            return grid;
        }

        /// <summary>
        /// The returned label is bound to IsSelected, so it is visible only in the selected row.
        /// </summary>
        private static Label CreateSelectedOnlyLabel()
        {
            Label label = new Label();
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ProjectListItem.IsSelected)));
            label.HorizontalOptions = LayoutOptions.Start;
            label.VerticalOptions = LayoutOptions.Start;
            return label;
        }

        /// <summary>
        /// Registers the element in the row's name scope and copies the name into StyleId, unless a
        /// StyleId is already set.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Tries the page resources first, then the application's, and returns null if neither has
        /// the key, so callers that cast the result get null.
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

        /// <summary>
        /// One static template is shared by every row and page instance; each label it creates
        /// binds its text to ActivityName.
        /// </summary>
        private static readonly DataTemplate ActivityNameTemplate = new DataTemplate(() =>
        {
            var activityNameLabel = new Label();
            activityNameLabel.SetBinding(Label.TextProperty, nameof(ApiActivityInfo.ActivityName));
            return activityNameLabel;
        });

        /// <summary>
        /// CreateContent builds a new Label on each call, so rows do not share label instances.
        /// </summary>
        private object CreateActivityItemView() => ActivityNameTemplate.CreateContent();
    }
}
