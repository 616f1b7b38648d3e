/*
 * Shows the current user's approved leave requests for a date range picked on two date pickers,
 * which start at today and two months ahead. The list is fetched again from ApprovalService when
 * the page appears and after each date selection. Results are sorted by latest start date first
 * and placed into the view model and the list control, and an empty result shows a placeholder
 * instead. Managing a selected request passes it through NavigationService and then moves to the
 * manageleave route.
 */
using System.Linq;
using LanvoLixApp.Model;
using System.Collections.ObjectModel;
using LanvoLix.Services;
using LanvoLix.Models;
using LanvoLix.MAUI.App.Services;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ListMyApprovedLeaveRequestsPage : LanvoLixBasePage
{
    private ApprovedLeaveRequestViewModel ViewModel;
    public ListMyApprovedLeaveRequestsPage()
	{
		InitializeComponent();
        ViewModel = new ApprovedLeaveRequestViewModel();
        BindingContext = ViewModel;
        configureDatePickers();
        configureLeaveRequestsList();
	}

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await refreshList();
    }

    private void configureLeaveRequestsList()
    {
        LeaveRequests.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedLeaveRequest");
    }

    private void configureDatePickers()
    {
        StartDatePicker.Date = DateTime.Today; 
        EndDatePicker.Date = DateTime.Today.AddMonths(2);
    }

    private async Task refreshList()
    {
        // The date pickers' values are passed as the range bounds, and each result is copied into
        // a list item with the same fields.
        var leaveRequestListItems = (await new ApprovalService().GetMyApprovedLeaveRequests(
            StartDatePicker.Date.Value,
            EndDatePicker.Date.Value
        ))
        .Select(lr => new LanvoLix.Models.LeaveRequestListItem
        {
            Id = lr.Id,
            Comment = lr.Comment,
            EndDate = lr.EndDate,
            StartDate = lr.StartDate,
            ActivityId = lr.ActivityId,
            ActivityName = lr.ActivityName,
            UserName = lr.UserName,
            Status = lr.Status
        })
        .OrderByDescending(i => i.StartDate);

        NoRequests.IsVisible = !leaveRequestListItems.Any();
        LeaveRequests.IsVisible = leaveRequestListItems.Any();

        ViewModel.LeaveRequests = new ObservableCollection<LanvoLix.Models.LeaveRequestListItem>(leaveRequestListItems);
        // Clears the selection before the items change, so a pick from the old list can't carry
        // over and the user must choose again.
        LeaveRequests.SelectedItem = null;
        LeaveRequests.ItemsSource = ViewModel.LeaveRequests;
    }

    private async void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Keeps the range from being reversed: for example, if the start moves to 10 June while
        // the end is 5 June, the end becomes 10 June before the fetch.
        if (EndDatePicker.Date < StartDatePicker.Date)
        {
            EndDatePicker.Date = StartDatePicker.Date;
        }

        await refreshList();
    }

    private async void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        await refreshList();
    }

    private async void ManageLeave_Clicked(object sender, EventArgs e)
    {        
        if (LeaveRequests.SelectedItem != null)
        {
            var selectedItem = (LanvoLix.Models.LeaveRequestListItem)LeaveRequests.SelectedItem;
            // Navigation only happens when the first window's page is the app shell; otherwise the
            // click does nothing.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is LanvoLix.AppShell)
            {
                // Set before navigating so the manage page has the chosen request available.
                NavigationService.LeaveRequestListItem = selectedItem;

                await Shell.Current.GoToAsync("manageleave");
            }
        }
        else
        {
            await DisplayAlert(LanvoLix.L10n.Localize("ManageLeave"), LanvoLix.L10n.Localize("MustSelectLeaveRequest"), "OK");
        }
    }
}
