/*
 * Shows the user's open leave requests, newest start date first, and lets them add, edit, delete
 * or manage the selected one. The constructor binds an empty view model and reloads the list
 * whenever a PoppedMessage arrives. OnAppearing checks login, swaps in a fresh view model, rebinds
 * the list control and loads data through RefreshList, the single loader used by every path. Add
 * and edit open the entry page modally; delete confirms first and then reloads.
 */
#nullable disable
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix.Models;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ListMyOpenLeaveRequestsPage : LanvoLixBasePage
{
    private LeaveRequestPageViewModel ViewModel;

    public ListMyOpenLeaveRequestsPage()
    {
        ViewModel = new LeaveRequestPageViewModel
        {
            LeaveRequests = new ObservableCollection<LeaveRequestListItem>()
        };

        InitializeComponent();

        // The page itself is the recipient, so each PoppedMessage reloads the list and changes
        // made on other pages show up without the page appearing again.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) => 
        {
            await RefreshList();
        });

        BindingContext = ViewModel;
    }

    async protected override void OnAppearing()
    {
        base.OnAppearing();

        if (this.BindingContext == null)
        {
            BindingContext = ViewModel;
        }

        // A logged-out user gets a new AppShell as the window's root page and the method returns
        // before any data is fetched.
        var isLoggedIn = await LoginManager.IsLoggedInAsync();
        if (!isLoggedIn)
        {
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            if (window != null)
            {
                window.Page = new LanvoLix.AppShell();
            }
            return;
        }

        // Recreate the ViewModel to ensure a fresh state
        ViewModel = new LeaveRequestPageViewModel
        {
            LeaveRequests = new ObservableCollection<LeaveRequestListItem>()
        };

        // Update the BindingContext and ItemsSource to bind to the new ViewModel
        this.LeaveRequests.BindingContext = ViewModel;
        // ItemsSource must follow the new view model; otherwise the control keeps showing the old
        // collection, which RefreshList no longer fills.
        this.LeaveRequests.ItemsSource = ViewModel.LeaveRequests;

        await RefreshList();
    }

    public async Task RefreshList()
    {
        var approvalService = new ApprovalService();

        // This is a deferred query: Any and the foreach each enumerate it, repeating the mapping
        // and sort. With start days 5 and 12, the day 12 request is listed first.
        var openLeaveRequests = (await approvalService.GetOpenLeaveRequests())
            .Select(lr => new LeaveRequestListItem
            {
                Id = lr.Id,
                Comment = lr.Comment,
                EndDate = lr.EndDate,
                StartDate = lr.StartDate,
                ActivityId = lr.ActivityId,
                ActivityName = lr.ActivityName
            })
            .OrderByDescending(i => i.StartDate);

        var hasOpenRequests = openLeaveRequests.Any();
        // LabelApproved shows only when there are requests, and NoOpenRequests shows only when
        // there are none.
        LabelApproved.IsVisible = hasOpenRequests;
        NoOpenRequests.IsVisible = !hasOpenRequests;

        // Refilling the same ObservableCollection keeps the bound source and raises change
        // notifications for each cleared and added item.
        ViewModel.LeaveRequests.Clear();

        foreach (var s in openLeaveRequests)
        {
            ViewModel.LeaveRequests.Add(s);
        }

        //need to clear selected leave request
        LeaveRequests.SelectedItem = null;
    }

    async void AddLeaveRequest_Clicked(object sender, EventArgs e)
    {
        // No item is passed here, unlike EditLeaveRequest, which hands the selected item to the
        // entry page.
        var ctrl = new LanvoLix.LeaveRequestEntryPage();
        var modal = new LanvoLixNavigationPage(ctrl);

        await this.Navigation.PushModalAsync(modal);
    }

    async void ModifyLeaveRequest_Clicked(object sender, EventArgs e)
    {
        await EditLeaveRequest();
    }

    async void DeleteLeaveRequest_Clicked(object sender, EventArgs e)
    {
        await RemoveLeaveRequest();
        // The reload runs even when the user declined or nothing was selected.
        await RefreshList();
    }

    async void ManageLeave_Clicked(object sender, EventArgs e)
    {
        if (LeaveRequests.SelectedItem != null)
        {
            var request = LeaveRequests.SelectedItem as LeaveRequestListItem;
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            // Shell routing is used only when the root page is an AppShell; otherwise the tap does
            // nothing and shows no alert.
            if (window?.Page is LanvoLix.AppShell)
            {
                // The selected request is handed to the target page through this static property
                // before routing to "manageleave".
                LanvoLix.MAUI.App.Services.NavigationService.LeaveRequestListItem = request;
                await Shell.Current.GoToAsync("manageleave");
            }
        }
        else
            await DisplayAlert(LanvoLix.L10n.Localize("ManageLeave"), LanvoLix.L10n.Localize("MustSelectLeaveRequest"), "OK");
    }

    async Task RemoveLeaveRequest()
    {
        if (LeaveRequests.SelectedItem != null)
        {
            var request = LeaveRequests.SelectedItem as LeaveRequestListItem;
            //show alert to confirm
            var result = await DisplayAlert(LanvoLix.L10n.Localize("Delete"), LanvoLix.L10n.Localize("DeleteConfirmation"), LanvoLix.L10n.Localize("Yes"), LanvoLix.L10n.Localize("No"));
            // The service call runs only when the user picks Yes.
            if (result)
            {
                var approvalService = new ApprovalService();
                await approvalService.DeleteLeaveRequest(request.Id);
            }
        }
        else
            await DisplayAlert(LanvoLix.L10n.Localize("Delete"), LanvoLix.L10n.Localize("MustSelectLeaveRequest"), "OK");
    }

    async Task EditLeaveRequest()
    {
        if (LeaveRequests.SelectedItem != null)
        {
            var ctrl = new LanvoLix.LeaveRequestEntryPage(LeaveRequests.SelectedItem as LeaveRequestListItem);
            var modal = new LanvoLixNavigationPage(ctrl);

            await this.Navigation.PushModalAsync(modal);
        }
        else
            await DisplayAlert(LanvoLix.L10n.Localize("Update"), LanvoLix.L10n.Localize("MustSelectLeaveRequest"), "OK");
    }
}
