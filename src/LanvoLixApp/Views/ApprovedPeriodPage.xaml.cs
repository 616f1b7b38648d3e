/*
 * Lists the users tied to one approval period, lets the user approve or unapprove each one, and
 * opens hour editing for users not yet approved. The period given to the constructor supplies the
 * id for every ApprovalService call and the dates passed to the hours page. The list is reloaded
 * from the service when the page appears, after each approve or unapprove, and whenever an
 * HourEntrySavedMessage is received. Row selection is tracked by hand so that tapping the selected
 * row again clears it, and the approve button's label follows the selected user's Approved flag.
 */
using LanvoLix;
using LanvoLix.Models;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Services;
using LanvoLixApp.Model;
using System.Collections.ObjectModel;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using CommunityToolkit.Mvvm.Messaging;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    /// <summary>
    /// Row whose IsSelected flag was last set to true; kept so that row's flag can be cleared when
    /// a different row is chosen.
    /// </summary>
    UserListItem lastItemSelected;
    ApprovedPeriodListItem approvedPeriodSelected;

    public ApprovedPeriodPage(ApprovedPeriodListItem selectedItem)
	{
		InitializeComponent();
        approvedPeriodSelected = selectedItem;
        LabelPeriod.Text = selectedItem.FormattedStartDate + " - " + selectedItem.FormattedEndDate;
        BindingContext = new ApprovedPeriodViewModel();
        // Each HourEntrySavedMessage received while this page is registered reloads the user list
        // from the service.
        WeakReferenceMessenger.Default.Register<HourEntrySavedMessage>(this, async (r,m) => await RefreshList(r));
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning from a modal page also refreshes the list.
        await GetUsersForApproval();
    }

    private async void Back_Clicked(object sender, EventArgs e)
    {
        if (Shell.Current.Navigation.NavigationStack.Count > 0)
        {
            await Shell.Current.Navigation.PopModalAsync();
        }
    }

    private async Task GetUsersForApproval()
    {
        // Selection is cleared first because the collection is rebuilt. If the service returns
        // null or no users, ItemsSource keeps its previous collection.
        UsersForApproval.SelectedItem = null;
        ApprovalService service = new ApprovalService();

        List<User> users = await service.GetUsersForApproval(approvedPeriodSelected.Id);

        if (users != null && users.Count > 0)
        {
            // Rows are sorted by the decoded user name.
            var listItems = users.Select(u => new UserListItem
            {
                Id = u.Id,
                UserName = u.DecodedUserName,
                Approved = u.Approved,
                ParentProjects = u.ParentProjects,
                Projects = u.Projects,
                ProjectTotalTime = u.TotalTime,
                ContractHours = u.FormattedContractHours
            })
                .OrderBy(i => i.UserName);

            ObservableCollection<UserListItem> usersList = new ObservableCollection<UserListItem>();

            foreach (var item in listItems)
            {
                usersList.Add(item);
            }
            UsersForApproval.ItemsSource = usersList;
        }
    }

    private async Task RefreshList(object sender)
    {
        await GetUsersForApproval();
    }

    private async void ApproveUserButton_Clicked(object sender, EventArgs e)
    {
        var selectedItem = (UserListItem)UsersForApproval.SelectedItem;
        ApprovalService service = new ApprovalService();

        if (selectedItem != null)
        {
            // The single button toggles approval based on the row's current Approved value.
            if (selectedItem.Approved)
                await service.UnApprove(approvedPeriodSelected.Id, selectedItem.Id);
            else
                await service.Approve(approvedPeriodSelected.Id, selectedItem.Id);

            // Reloading picks up the new Approved state; it also clears the selection, so another
            // tap is needed before acting again.
            await GetUsersForApproval();
        }
        else
        {
            await DisplayAlert(L10n.Localize("Approve"), L10n.Localize("ValidateViewApproveHours"), "OK");
        }
    }

    private void CheckboxApproved_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
    }

    private async void ModifyHours_Clicked(object sender, EventArgs e)
    {
        var selectedItem = (UserListItem)UsersForApproval.SelectedItem;

        if (selectedItem != null)
        {
            // Approved users are blocked from editing; their approval must be removed first.
            if (selectedItem.Approved)
            {
                await DisplayAlert(L10n.Localize("UpdateHours"), L10n.Localize("CannotEditHoursForApprovedUser"), "OK");
            }
            else
            {
                await Shell.Current.Navigation.PushModalAsync(new LanvoLixNavigationPage(new ListHoursPage(selectedItem, approvedPeriodSelected.StartDate, approvedPeriodSelected.EndDate)));
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("UpdateHours"), L10n.Localize("ValidateUpdate"), "OK");
        }
    }

    private void UsersForApproval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedUser = (UserListItem)UsersForApproval.SelectedItem;

        if (selectedUser == null) return;

        // A second tap on the selected row deselects it. Setting SelectedItem to null raises this
        // handler again, which then stops at the null check.
        if (selectedUser.IsSelected)
        {
            selectedUser.IsSelected = false;
            UsersForApproval.SelectedItem = null;
            lastItemSelected = null;
        }
        else
        {
            selectedUser.IsSelected = true;
            // Only one row keeps IsSelected true, so the previous row is cleared unless it is the
            // same item.
            if (lastItemSelected != null && lastItemSelected != selectedUser)
            {
                lastItemSelected.IsSelected = false;
            }
            lastItemSelected = selectedUser;
        }

        if (selectedUser != null)
        {
            // The button shows the removal label at the smaller Micro size for approved users and
            // the Approve label at Small size otherwise.
            if (selectedUser.Approved)
            {
                ApproveUserButton.Text = L10n.Localize("RemoveApproval");
                ApproveUserButton.FontSize = FontSizes.Micro;
            }
            else
            {
                ApproveUserButton.Text = L10n.Localize("Approve");
                ApproveUserButton.FontSize = FontSizes.Small;
            }
        }
    }
}
