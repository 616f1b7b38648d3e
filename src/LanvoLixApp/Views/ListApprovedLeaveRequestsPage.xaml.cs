/*
 * Shows the approved leave requests for the users the signed-in user may approve, filtered by a
 * user picker and a start and end date, and lets a selected request be retracted. Once the page
 * appears and the login check passes, the pickers are filled and bound to the view model. After
 * that, every filter change, delete, or approve or reject message ends in RefreshList, which
 * reloads the list from ApprovalService and replaces the collection shown. The refreshes counter
 * is the only state these loads share, and it decides which of them may update the screen.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using System.Collections.ObjectModel;
using System.Net;

namespace LanvoLixApp.Views;

public partial class ListApprovedLeaveRequestsPage : LanvoLixBasePage
{
    private ApprovedLeaveRequestViewModel ViewModel;
    /// <summary>
    /// Counts started loads; each RefreshList takes the next number and drops its result if another
    /// load has begun since.
    /// </summary>
    private int refreshes;

    public ListApprovedLeaveRequestsPage()
    {
        InitializeComponent();

        ViewModel = new ApprovedLeaveRequestViewModel();

        // Approvals and rejections are signalled through the messenger, so the list is reloaded
        // here; the message's sender is passed on but RefreshList does not use it.
        WeakReferenceMessenger.Default.Register<ApprovedRequestMessage>(this, async (r, m) =>
        {
            await RefreshList(m.Sender);
        });
        WeakReferenceMessenger.Default.Register<RejectRequestMessage>(this, async (r, m) =>
        {
            await RefreshList(m.Sender);
        });

        BindingContext = ViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (!await LoginManager.IsLoggedInAsync())
        {
            // If not logged in, the window is switched to the shell and the rest of OnAppearing
            // is skipped.
            if (Application.Current?.Windows.FirstOrDefault() != null)
            {
                Application.Current.Windows.FirstOrDefault().Page = new LanvoLix.AppShell();
            }
            return;
        }

        // The pickers are filled before the selection binding and the first load, because
        // RefreshList reads the selected user and both dates.
        await configureUserAndDatePickers();
        LeaveRequests.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedLeaveRequest");
        await RefreshList();
    }


    private async Task getUsers()
    {
        List<UserInfo> users = await new ApprovalService().GetUsersIcanApprove();

        // The entry at index 0 has an empty Guid as its id and stands for all users; it is the one
        // selected by default in configureUserAndDatePickers.
        users.Insert(0,
             new UserInfo
             {
                 Id = Guid.Empty.ToString(),
                 Name = L10n.Localize("AllUsers")
             });

        ViewModel.Users = users;

        // Names are HTML-decoded in place on the same objects the picker shows, so an encoded
        // &amp; is displayed as &.
        foreach (var user in ViewModel.Users)
        {
            user.Name = WebUtility.HtmlDecode(user.Name);
        }
    }

    private async Task configureUserAndDatePickers()
    {
        await getUsers();
        UserNamePicker.Title = L10n.Localize("SelectUser");
        UserNamePicker.BindingContext = ViewModel;

        UserNamePicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ViewModel.Users)));
        UserNamePicker.ItemDisplayBinding = new Binding(nameof(UserInfo.Name));
        UserNamePicker.SetBinding(Picker.SelectedItemProperty, "SelectedUser");
        // Setting the index after the SelectedItem binding pushes the all-users entry into
        // SelectedUser, whose id RefreshList needs.
        UserNamePicker.SelectedIndex = 0;

        // The default range runs from today to two months ahead, e.g. 5 May to 5 July.
        StartDatePicker.Date = DateTime.Today;
        EndDatePicker.Date = DateTime.Today.AddMonths(2);
    }

    private async Task RefreshList(object sender)
    {
        await RefreshList();
    }


    private async Task RefreshList()
    {
        // Loads overlap while the page appears (the picker and the dates each start one), and
        // only the latest may fill the list: an older answer can arrive last.
        var refresh = ++refreshes;
        // The results are ordered with the newest start date first; the query stays lazy, so Any
        // and the collection constructor each enumerate the in-memory results.
        var leaveRequestListItems = (await new ApprovalService().GetApprovedLeaveRequests(StartDatePicker.Date.Value, EndDatePicker.Date.Value, ViewModel.SelectedUser.Id))
                           .Select(lr => new LeaveRequestListItem
                           {
                               Id = lr.Id,
                               Comment = lr.Comment,
                               EndDate = lr.EndDate,
                               StartDate = lr.StartDate,
                               ActivityId = lr.ActivityId,
                               ActivityName = lr.ActivityName,
                               UserName = lr.UserName,
                               Status = lr.Status,
                           })
                           .OrderByDescending(i => i.StartDate);
        if (refresh != refreshes)
            return;
        var hasLeaveRequests = leaveRequestListItems.Any();

        // With an empty result only the NoRequests message shows, and the list and delete button
        // are hidden.
        NoRequests.IsVisible = !hasLeaveRequests;
        LeaveRequests.IsVisible = hasLeaveRequests;
        DeleteLeaveRequest.IsVisible = hasLeaveRequests;

        ViewModel.LeaveRequests = new ObservableCollection<LeaveRequestListItem>(leaveRequestListItems);
        // Selection is cleared before the new source is set, so no item from the old list stays
        // selected.
        LeaveRequests.SelectedItem = null;
        LeaveRequests.ItemsSource = ViewModel.LeaveRequests;
    }

    private async void DeleteLeaveRequest_Clicked(object sender, EventArgs e)
    {
        // The list is reloaded after every click, even when nothing was selected or the user
        // answered No.
        await RemoveLeaveRequest();
        await RefreshList();
    }

    private async Task RemoveLeaveRequest()
    {
        if (LeaveRequests.SelectedItem != null)
        {
            var request = (LeaveRequestListItem)LeaveRequests.SelectedItem;
            bool answer = await DisplayAlert(
                                            L10n.Localize("Delete"),
                                            L10n.Localize("DeleteConfirmation"),
                                            L10n.Localize("Yes"),
                                            L10n.Localize("No"));
            // Only a Yes answer retracts the request; No leaves it untouched.
            if (answer)
            {
                 await new ApprovalService().RetractLeaveRequest(request.Id);
            }

        }
        else
        {
            await DisplayAlert(
                L10n.Localize("Delete"),
                L10n.Localize("MustSelectLeaveRequest"),
                "OK");
        }
    }
    private async void UserNamePicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        await RefreshList();
    }

    private async void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // The end date is pulled up to the start date, e.g. start 10 March with end 1 March makes
        // the end 10 March, so the range never runs backwards.
        if (EndDatePicker.Date < StartDatePicker.Date)
        {
            EndDatePicker.Date = StartDatePicker.Date;
        }

        await RefreshList();
    }

    private async void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        await RefreshList();
    }
    private void LeaveRequests_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

}
