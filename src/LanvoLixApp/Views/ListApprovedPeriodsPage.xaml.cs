/*
 * Shows the current user's approved periods, newest start date first, and lets one be picked and
 * opened for approval. When the page appears, it checks the login and either swaps the window to a
 * new AppShell or loads the periods. A PoppedMessage also reloads them. Each load builds fresh
 * list items and replaces the CollectionView's source. Selection keeps IsSelected on for at most
 * one item by remembering the last pick in lastItemSelected, and the approve button needs a
 * selected item before it opens the modal page.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using Microsoft.Maui.Devices;

namespace LanvoLixApp.Views;

public partial class ListApprovedPeriodsPage : LanvoLixBasePage
{
    /// <summary>
    /// The item whose IsSelected flag was set last, so it can be cleared when another is picked; it
    /// is reset to null after a reload.
    /// </summary>
    ApprovedPeriodListItem? lastItemSelected;
    public ListApprovedPeriodsPage()
    {
        InitializeComponent();

        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            if (!Utilities.Utilities.IsASmallDevice())
            {
                // Only iOS devices that are not small get the 30 bottom margin on the approve
                // button.
                ApproveHoursButton.Margin = new Thickness(6, 6, 6, 30);
            }
        }

        // Registers this page as a recipient, so every PoppedMessage reloads the list.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) =>
        {
            await RefreshList();
        });

        BindingContext = new ListApprovedPeriodsViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Users who are not logged in get a fresh AppShell.
        if (!await LoginManager.IsLoggedInAsync())
        {
            Window? mainWindow = Application.Current?.Windows.FirstOrDefault();

            if (mainWindow != null)
            {
                // After the page is replaced, the return below skips loading the periods.
                mainWindow.Page = new AppShell();
            }
            return;
        }

        await GetApprovedPeriods();
    }

    private async Task GetApprovedPeriods()
    {
        //Get the list of Periods for the current user
        List<ApprovedPeriod>? periods = await (new ApprovalService()).GetApprovedPeriods();
        // A null or empty result leaves the current ItemsSource as it is, so earlier items stay on
        // screen.
        if (periods != null && periods.Count > 0)
        {
            //converts the result to an ObservableCollection for binding in a CollectionView.
            var approvedPeriods = periods.Select(ap => new ApprovedPeriodListItem()
            {
                Id = ap.Id,
                Comment = ap.Comment,
                EndDate = ap.EndDate,
                StartDate = ap.StartDate
            }).OrderByDescending(i => i.StartDate);

            var approvedPeriodsList = new System.Collections.ObjectModel.ObservableCollection<ApprovedPeriodListItem>();

            foreach (var item in approvedPeriods)
            {
                approvedPeriodsList.Add(item);
            }

            ApprovedPeriods.ItemsSource = approvedPeriodsList;
        }
    }

    private async Task RefreshList()
    {
        await GetApprovedPeriods();
    }

    private async void ApproveHoursButton_Clicked(object? sender, EventArgs e)
    {
        if (ApprovedPeriods.SelectedItem != null)
        {
            await Shell.Current.Navigation.PushModalAsync(new LanvoLixNavigationPage(new ApprovedPeriodPage((ApprovedPeriodListItem)ApprovedPeriods.SelectedItem)));
        }
        else
        {
            await DisplayAlert(L10n.Localize("ApproveHours"), L10n.Localize("ValidatePeriod"), "OK");
        }
    }

    private async void ApprovedPeriods_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var selectedPeriod = ApprovedPeriods.SelectedItem as ApprovedPeriodListItem;
        if (selectedPeriod == null)
        {
            return;
        }
        // Picking an item that is already flagged reloads the list, which builds new items and so
        // drops every flag, then forgets the last pick.
        if (selectedPeriod.IsSelected)
        {
            await GetApprovedPeriods();
            lastItemSelected = null;
        }
        else
        {
            selectedPeriod.IsSelected = true;
            if (lastItemSelected != null)
            {
                lastItemSelected.IsSelected = false;
            }
            lastItemSelected = selectedPeriod;
        }

    }
}
