/*
 * Shows the leave details of one leave request and lets the user add, modify or delete them. The
 * request is taken from NavigationService when the page is built. Each time the page appears it
 * checks the login, then binds the list's selection and loads the details from ApprovalService.
 * Add and modify open LeaveDetailPage modally. Any PoppedMessage and every delete attempt reload
 * the list. Selection is tracked through lastItemSelected together with each item's IsSelected
 * flag.
 */
using System.Collections.ObjectModel;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.MAUI.App.Services;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using LanvoLixApp.Utilities;

using L10n = LanvoLix.L10n;

namespace LanvoLixApp.Views;

public partial class ListLeaveDetailsPage : LanvoLixBasePage
{
    private LeaveDetailPageViewModel ViewModel;
    private LeaveDetailListItem lastItemSelected;

    public ListLeaveDetailsPage()
    {
        InitializeComponent();

        ViewModel = new LeaveDetailPageViewModel();
        // Read once here, so later changes to NavigationService.LeaveRequestListItem do not reach
        // this page.
        ViewModel.LeaveRequestListItem = NavigationService.LeaveRequestListItem;

        this.BindingContext = ViewModel;

        // Any PoppedMessage reloads the list from the service. The messenger holds this page only
        // weakly.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this,
            async (r, m) =>
            {
                await RefreshList();
            });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // When logged out, the first window's root page is replaced by a new shell and nothing is
        // loaded.
        if (!await LoginManager.IsLoggedInAsync())
        {
            var currentWindow = Application.Current?.Windows.FirstOrDefault();
            if (currentWindow != null)
                currentWindow.Page = new LanvoLix.AppShell();
            return;
        }

        await ConfigureLeaveDetailsList();
    }

    private async Task RefreshList()
    {
        var leaveDetailsList = await GetLeaveDetails();

        // Each refresh builds new item objects and assigns them both to the view model and
        // directly to the list's ItemsSource.
        ViewModel.LeaveDetails = new ObservableCollection<LeaveDetailListItem>(leaveDetailsList);
        LeaveDetails.ItemsSource = ViewModel.LeaveDetails;
    }

    private async Task ConfigureLeaveDetailsList()
    {
        // Runs on every appearance and binds the list's SelectedItem to the view model's
        // SelectedItem.
        LeaveDetails.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItem");
        await RefreshList();
    }

    public async Task<List<LeaveDetailListItem>> GetLeaveDetails()
    {
        var leaveDetails = await new LanvoLix.Services.ApprovalService().GetLeaveDetailsForLeaveRequest(ViewModel.LeaveRequestListItem.Id);
        // Copies only Id, LeaveRequestId, Date and Hours from each service record.
        var leaveDetailListItems = leaveDetails.Select(ld => new LeaveDetailListItem()
        {
            Id = ld.Id,
            LeaveRequestId = ld.LeaveRequestId,
            Date = ld.Date,
            Hours = ld.Hours
        }).ToList();
        return leaveDetailListItems;
    }

    private async void AddLeaveDetailListItem_Clicked(object sender, EventArgs e)
	{
        // Add passes the request and the current details, while modify passes the whole view
        // model, which carries the bound selection.
        await Navigation.PushModalAsync(new LanvoLixNavigationPage(new LanvoLix.LeaveDetailPage(ViewModel.LeaveRequestListItem, ViewModel.LeaveDetails)));
	}

    private async void ModifyLeaveDetailListItem_Clicked(object sender, EventArgs e)
    {
        if (LeaveDetails.SelectedItem is not null)
        {
            await Navigation.PushModalAsync(new LanvoLixNavigationPage(new LanvoLix.LeaveDetailPage(ViewModel)));
        }
        else
            await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustSelectLeaveDetail"), "OK");
    }

    private async void DeleteLeaveDetailListItem_Clicked(object sender, EventArgs e)
    {
        await RemoveLeaveDetail();

        // Reloads even when the user declined the confirmation or nothing was selected.
        await RefreshList();
    }

    private async Task RemoveLeaveDetail()
    {
        if (LeaveDetails.SelectedItem is not null)
        {
            LeaveDetailListItem entry = ((LeaveDetailListItem)LeaveDetails.SelectedItem);
            var userSaysYesDelete = await DisplayAlert(L10n.Localize("DeleteLeaveDetail"), L10n.Localize("DeleteConfirmation"), L10n.Localize("Yes"), L10n.Localize("No"));

            if (userSaysYesDelete)
            {
                // The delete is keyed by both the request id and the detail id.
                await new LanvoLix.Services.ApprovalService().DeleteLeaveRequestDay(entry.LeaveRequestId, entry.Id);
            }
        }
        else
            await DisplayAlert(L10n.Localize("DeleteLeaveDetail"), L10n.Localize("MustSelectLeaveDetail"), "OK");
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void LeaveDetails_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var currentSelection = e.CurrentSelection?.FirstOrDefault() as LeaveDetailListItem;
        if (currentSelection == null)
            return;

        // Tapping the marked item again reloads the list, which replaces the item objects, and
        // forgets the last selection.
        if (lastItemSelected == currentSelection)
        {
            await RefreshList();
            lastItemSelected = null;
            return;
        }

        // Clears the previous item's flag so only one item stays marked.
        if(lastItemSelected != null)
            lastItemSelected.IsSelected = false;

        currentSelection.IsSelected = true;
        lastItemSelected = currentSelection;
    }
}
