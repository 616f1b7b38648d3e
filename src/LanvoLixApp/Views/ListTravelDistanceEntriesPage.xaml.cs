/*
 * Shows the signed-in user's travel distance entries for a range chosen with two date pickers, and
 * opens modal pages to add or edit entries or asks before deleting one. Each time the page appears
 * it checks the login, loads projects into the view model, updates the approved-period warning and
 * reloads the list. The list is fetched again from the service on each refresh, which runs on
 * appearance, date changes, deletes and every PoppedMessage. Editing is limited to admins or the
 * entry's own user.
 */
using Microsoft.Extensions.DependencyInjection;
using LanvoLix;
using LanvoLix.Services;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using LanvoLixApp.Views;
using CommunityToolkit.Mvvm.Messaging;

namespace LanvoLixApp.Views;

public partial class ListTravelDistanceEntriesPage : LanvoLixBasePage
{
    /// <summary>
    /// Binding context of the page; RefreshList replaces its TravelDistanceEntries collection with
    /// a new one on every call.
    /// </summary>
    private TravelDistancePageViewModel ViewModel;

    public ListTravelDistanceEntriesPage()
    {
        InitializeComponent();
        ViewModel = new TravelDistancePageViewModel();
        BindingContext = ViewModel;

        // Reloads the list whenever a PoppedMessage is received; the default
        // WeakReferenceMessenger holds the page weakly, so this registration alone does not keep
        // it alive.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this,  async (r, m) =>
        {
            await RefreshList();
        });
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // When not logged in, the first window's root page becomes a new AppShell and the method
        // returns before any call that uses the stored UserId.
        if (!await LoginManager.IsLoggedInAsync())
        {
           if (Application.Current?.Windows.FirstOrDefault() is { } window)
                window.Page = new AppShell();
            return;
        }

        ViewModel.Projects = await new ProjectService().GetProjects();

        await toggleApprovedPeriodWarning();

        await configureTravelDistanceEntriesList();
    }
    /// <summary>
    /// Shows the warning and disables add, modify and delete when the picked range lies in an
    /// approved period, and otherwise re-enables all three, so it must run again after every date
    /// change.
    /// </summary>
    private async Task toggleApprovedPeriodWarning()
    {
        var userId = Preferences.Default.Get("UserId", "");
        var hoursEntryService = new HoursEntryService();

        var inApprovedPeriod = await hoursEntryService.DateRangeIsInApprovedPeriod(startDatePicker.Date.Value, endDatePicker.Date.Value, userId);

        if (inApprovedPeriod)
        {
            InApprovedPeriodWarning.IsVisible = true;
            AddTravelDistanceEntry.IsEnabled = false;
            ModifyTravelDistanceEntry.IsEnabled = false;
            DeleteTravelDistanceEntry.IsEnabled = false;
        }
        else
        {
            InApprovedPeriodWarning.IsVisible = false;
            AddTravelDistanceEntry.IsEnabled = true;
            ModifyTravelDistanceEntry.IsEnabled = true;
            DeleteTravelDistanceEntry.IsEnabled = true;
        }
    }
    /// <summary>
    /// Admins may edit any entry; other users only entries whose ApplicationUserId matches the
    /// UserId kept in preferences.
    /// </summary>
    private async Task<bool> IsAllowedToEdit(TravelDistanceEntry entry)
    {
        if (await IsAdminRole())
            return true;

        var loggedInUserId = Preferences.Default.Get("UserId", "");

        if (entry.ApplicationUserId == loggedInUserId)
            return true;

        return false;
    }
    private async Task configureTravelDistanceEntriesList()
    {
        // Any time the selected item changes, update the ViewModel
        TravelDistanceEntries.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedTravelDistanceEntry");

        await RefreshList();
    }
    private async Task RefreshList()
    {
        var userId = Preferences.Default.Get("UserId", "");

        // Throws if the stored UserId is not in GUID format.
        var applicationUserId = new Guid(userId);

        var tdeService = new TravelDistanceEntryService();


        var travelDistanceEntries = await tdeService.GetTravelDistanceEntries(startDatePicker.Date.Value, endDatePicker.Date.Value, applicationUserId);
        ViewModel.TravelDistanceEntries = new System.Collections.ObjectModel.ObservableCollection<TravelDistanceEntry>(travelDistanceEntries);

        // Clears the selection before the source is replaced, so that no entry from the old list
        // stays selected; through the binding this also sets SelectedTravelDistanceEntry to null.
        TravelDistanceEntries.SelectedItem = null;

        TravelDistanceEntries.ItemsSource = ViewModel.TravelDistanceEntries;
    }
    private async void AddTravelDistanceEntry_Clicked(object sender, EventArgs e)
    {
        // Passes no entry to the page; this handler does not refresh the list, which reloads only
        // on a PoppedMessage or when the page appears again.
        await Navigation.PushModalAsync(new LanvoLixNavigationPage(new TravelDistanceEntryPage()));
    }
    private async void ModifyTravelDistanceEntry_Clicked(object sender, EventArgs e)
    {
        await EditTravelDistance();    
    }
    private async void DeleteTravelDistanceEntry_Clicked(object sender, EventArgs e)
    {
        await RemoveTravelDistance();
        // Runs after every delete attempt, including one that was cancelled or made with no
        // selection.
        await RefreshList();
    }
    private async Task EditTravelDistance()
    {
        if (TravelDistanceEntries.SelectedItem != null)
        {
            var selectedEntry = (TravelDistanceEntry)TravelDistanceEntries.SelectedItem;

            // Without permission an alert is shown and no page is opened.
            if (await IsAllowedToEdit(selectedEntry))
                await Navigation.PushModalAsync(new LanvoLixNavigationPage(new TravelDistanceEntryPage(selectedEntry)));
            else
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustBeAdminToUpdateTravelDistanceEntry"), "OK");
        }
        else
        {
            await DisplayAlert(L10n.Localize("Update"), L10n.Localize("ValidateUpdate"), "OK");
        }
    }
    private async Task RemoveTravelDistance()
    {
        if (TravelDistanceEntries.SelectedItem != null)
        {
            var selectedEntry = (TravelDistanceEntry)TravelDistanceEntries.SelectedItem;

            if (await DisplayAlert(L10n.Localize("DeleteTravelDistanceEntry"), L10n.Localize("DeleteTravelDistanceEntryConfirmation"), L10n.Localize("Yes"), L10n.Localize("No")))
            {
                var tdeService = new TravelDistanceEntryService();

                // Deletes by Id on the service; the local list changes only when the caller
                // refreshes it.
                await tdeService.DeleteTravelDistanceEntry(selectedEntry.Id);
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("DeleteTravelDistanceEntry"), L10n.Localize("MustSelectTravelDistanceEntry"), "OK");
        }
    }
    private async void startDatePicker_DateSelected(object sender, EventArgs e)
    {
        // Keeps start no later than end: choosing a start of the 10th while the end is the 5th
        // moves the end to the 10th.
        if (startDatePicker.Date > endDatePicker.Date)
            endDatePicker.Date = startDatePicker.Date;

        await toggleApprovedPeriodWarning();
        await RefreshList();
    }
    private async void endDatePicker_DateSelected(object sender, EventArgs e)
    {
        // Same rule from the other side: an end before the start pulls the start back to the end
        // date.
        if (startDatePicker.Date > endDatePicker.Date)
            startDatePicker.Date = endDatePicker.Date;

        await toggleApprovedPeriodWarning();
        await RefreshList();
    }
}
