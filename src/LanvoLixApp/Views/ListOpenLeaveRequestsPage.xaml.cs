/*
 * Lists the leave requests awaiting approval and lets the user approve or reject the selected one.
 * Each time the page appears it checks the login, then RefreshList loads the requests from
 * ApprovalService, sorts them and sets which controls are visible. Both click handlers run their
 * action, which asks for confirmation, calls the service and broadcasts a message through
 * WeakReferenceMessenger, then reload the list.
 */
using CommunityToolkit.Mvvm.Messaging;

using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Services;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ListOpenLeaveRequestsPage : LanvoLixBasePage
{
    /// <summary>
    /// Also the page's BindingContext; RefreshList replaces its LeaveRequests collection on every
    /// load.
    /// </summary>
    private LanvoLixApp.Model.LeaveRequestPageViewModel ViewModel;

    public ListOpenLeaveRequestsPage()
    {
        InitializeComponent();
        this.ViewModel = new LanvoLixApp.Model.LeaveRequestPageViewModel();
        this.BindingContext = this.ViewModel;        
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        

        // Replaces the window's root page with AppShell when no user is logged in.
        if (!await LoginManager.IsLoggedInAsync())
        {
            // Fallback safeguard
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window != null)
                window.Page = new AppShell();
            return;
        }

        // Reloads on every appearance, so the list shows decisions made since it was last shown.
        await RefreshList();


    }

    private async Task RefreshList()
    {
        // The mapping and sort are lazy: they run once to build the collection below and again in
        // Any, while the service is awaited only once. Requests are ordered by start date, newest
        // first.
        var leaveRequests = (await new ApprovalService().GetOpenLeaveRequestsForApproval()).Select(lr => new LanvoLix.Models.LeaveRequestListItem
        {
            Id = lr.Id,
            Comment = lr.Comment,
            EndDate = lr.EndDate,
            StartDate = lr.StartDate,
            ActivityId = lr.ActivityId,
            ActivityName = lr.ActivityName,
            UserName=lr.UserName
        }).OrderByDescending(i => i.StartDate);

        ViewModel.LeaveRequests = new System.Collections.ObjectModel.ObservableCollection<LanvoLix.Models.LeaveRequestListItem>(leaveRequests);
        // Clearing the selection means a request already handled cannot stay selected and be sent
        // to the service a second time.
        this.LeaveRequests.SelectedItem = null;
        this.LeaveRequests.ItemsSource = ViewModel.LeaveRequests;

        // With no open requests, only the NoOpenRequests label is shown; the list and both buttons
        // are hidden.
        var hasRequests=leaveRequests.Any();    
        
        NoOpenRequests.IsVisible = !hasRequests;
        this.LeaveRequests.IsVisible = hasRequests;
        ApproveLeaveRequestButton.IsVisible = hasRequests;
        RejectLeaveRequestButton.IsVisible = hasRequests;
    }

    private async void ApproveLeaveRequest_Clicked(object sender, EventArgs e)
    {
        await ApproveLeaveRequest();
        // The list is reloaded even when nothing changed, for example when the user chose No or
        // had nothing selected.
        await RefreshList();
    }

    private async Task ApproveLeaveRequest()
    {
        
            if (this.LeaveRequests.SelectedItem != null)
            {
                var request = (LanvoLix.Models.LeaveRequestListItem)LeaveRequests.SelectedItem;

                // The user name is passed as the only argument to the localized format string;
                // answering No skips both the service call and the message.
                if (await this.DisplayAlert(L10n.Localize("Approve"), string.Format(L10n.Localize("ApproveLeaveRequestFor"), request.UserName), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    var service = new ApprovalService();

                    await service.ApproveLeaveRequest(request.Id);

                    // Sent only after the service call returns; if that call throws, no message
                    // goes out and the click handler does not reach its refresh.
                    WeakReferenceMessenger.Default.Send(new ApprovedRequestMessage(this));


                }
                return;
            }
            else
            {
                await this.DisplayAlert(L10n.Localize("Approve"),L10n.Localize("MustSelectLeaveRequest"), "OK");
            }
      
    }

    private async void RejectLeaveRequestButton_Clicked(object sender, EventArgs e)
    {
        await RejectLeaveRequest();
        await RefreshList();
    }

    private async Task RejectLeaveRequest()
    {
       
            if (this.LeaveRequests.SelectedItem != null)
            {
                var request = (LanvoLix.Models.LeaveRequestListItem)LeaveRequests.SelectedItem;

                // Follows the same confirm, call and notify steps as approval, with the reject
                // text, service method and message.
                if (await this.DisplayAlert(L10n.Localize("Reject"), string.Format(L10n.Localize("RejectLeaveRequestFor"), request.UserName), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    var service = new ApprovalService();

                    await service.RejectLeaveRequest(request.Id);

                    WeakReferenceMessenger.Default.Send(new RejectRequestMessage(this));


                }
                return;
            }
            else
            {
                await this.DisplayAlert(L10n.Localize("Reject"), L10n.Localize("MustSelectLeaveRequest"), "OK");
            }
       
    }
}
