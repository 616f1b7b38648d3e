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

namespace LanvoLixApp.Views
{
    public partial class ListProjectsPage : LanvoLixBasePage
    {
        ProjectListItem lastItemSelected;

        public ListProjectsPage()
        {
            InitializeComponent();

            // On iOS the bottom margin is raised to 30 only on devices that are not small.
            if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                if (!LanvoLixApp.Utilities.Utilities.IsASmallDevice())
                {
                    ManageActivities.Margin = new Thickness(6, 6, 6, 30);
                }
            }
            // Any PoppedMessage reloads the list, so closing a child page that added, edited or
            // deleted a project shows the change here.
            WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) => await RefreshList());
            BindingContext = new ListProjectsViewModel();
        }

        protected async override void OnAppearing()
        {         
            base.OnAppearing();
            await RestrictProjectManagementAccess();
        }

        private async Task RestrictProjectManagementAccess()
        {
            var org = await OrgCtx.GetAsync();
            // Controls are disabled only when the organisation restricts project management to
            // admins and the current user is not an org admin; otherwise they are left as they
            // are.
            bool otl = !await IsOrgAdminRole() && org.OnlyOrgAdminManageProject;
            if (otl)
            {
                DeleteProject.IsEnabled = false;
                ModifyProject.IsEnabled = false;
                AddProject.IsEnabled = false;
                ManageActivities.IsEnabled = false;
            }
        }

        private async Task GetProjects()
        {
            List<Project2> projectItems = await new ProjectService().GetProjects2();
            if (projectItems != null && projectItems.Count > 0)
            {
                // Projects are copied into list items and sorted by name, so the list order does
                // not depend on the order the service returns.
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
                // The list is replaced only when the service returns at least one project; on null
                // or an empty list the previous items stay on screen.
                Projects!.ItemsSource = projectNamesCollection;
            }
        }

        public async Task RefreshList()
        {
            await GetProjects();
        }

        private void AddProject_Clicked(object sender, EventArgs e)
        {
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
                    // Non-admins are routed to the ownership check; only the project's creator
                    // with role "User" reaches the activities page.
                    CheckAllowedUserManageActivities();
                }
            }
            else
            {
                // With no project selected, the activities page opens without a project.
                await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ListActivitiesPage()));
            }
        }

        private void CheckAllowedUserManageActivities()
        {
            ProjectListItem project = Projects!.SelectedItem as ProjectListItem;
            string? userId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");

            if (IsUserRole())
            {
                if (project?.CreatedByUserId == userId)
                {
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


        private async Task EditProject()
        {
            // Admins edit any project; everyone else goes through the ownership check. With no
            // selection, a prompt asks the user to select a project.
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

        private async Task CheckAllowedUserEditProject()
        {
            ProjectListItem project = Projects!.SelectedItem as ProjectListItem;
            string? userId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");

            if (IsUserRole())
            {
                // Ownership is checked against the UserId stored in preferences, which falls back
                // to an empty string when the key is absent.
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
                    // A non-admin may delete only with role "User" and only a project whose
                    // CreatedByUserId matches the stored UserId; any other role is refused.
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
        /// Nothing is deleted unless the user confirms; on success the list is reloaded, otherwise
        /// the service message is shown and the list is left unchanged.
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
        private bool IsUserRole()
        {
            // Blocks on the account lookup and compares the role text exactly, so "user" in
            // another case is not treated as the User role.
            if (SecureStorageAccountStore.GetAccountAsync().Result.Role == "User")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Tapping the already-selected item reloads the list, which replaces every item with a
        /// fresh unselected one and clears lastItemSelected, so a second tap acts as a deselect.
        /// Otherwise the new item is marked and the previous one unmarked, so at most one item
        /// carries IsSelected.
        /// </summary>
        private async void Projects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProjectListItem project = (ProjectListItem)Projects!.SelectedItem;
            if (project!.IsSelected)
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
    }
}
