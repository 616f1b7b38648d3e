using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using EzPasswordValidator.Checks;
using Microsoft.Extensions.Caching.Memory;
using LanvoLix;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using System.Collections.Concurrent;

namespace LanvoLixApp.Views;

public partial class ListHoursPage : LanvoLixBasePage
{
    /// <summary>
    /// Returns Guid.Empty when no project is chosen. This callers treat as "no project".
    /// </summary>
    private Guid GetSelectedProjectId()
    {
        if (ProjectPicker.SelectedItem != null)
        {
            return (ProjectPicker.SelectedItem as Project).Id;
        }
        else
        {
            return Guid.Empty;
        }
    }

    private async void DeleteHoursEntry_Clicked(object sender, EventArgs e)
    {
        DeleteHoursEntry.IsEnabled = false;
        try
        {
            // Closes open pickers before the confirmation alert so it does not appear over an
            // active input.
            await DismissInputsAsync();
            if (HourEntriesCollectionView.SelectedItem != null)
            {
                if (await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("DeleteConfirm"), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    HoursEntry hoursEntry = (HoursEntry)HourEntriesCollectionView.SelectedItem;

                    HoursEntryService hoursEntryService = new HoursEntryService();
                    await hoursEntryService.DeleteHoursEntry(hoursEntry.Id);

                    // Selection is cleared before the reload so the action state does not stay on
                    // the deleted entry.
                    HourEntriesCollectionView.SelectedItem = null;

                    await RefreshHourEntriesAsync();
                }
            }
            else
            {
                await DisplayAlert("Delete", L10n.Localize("ValidateDelete"), "OK");
            }
        }
        finally
        {
            DeleteHoursEntry.IsEnabled = true;
        }
    }

    private async void ModifyHoursEntry_Clicked(object sender, EventArgs e)
    {
        ModifyHoursEntry.IsEnabled = false;
        try
        {
            if (HourEntriesCollectionView.SelectedItem != null)
            {
                // The picker choices are copied into the filter fields before opening the entry
                // page. A picker with no selection leaves the previous filter in place.
                if (ParentProjectPicker.SelectedItem is Project selectedParentProjectFilter)
                {
                    this.selectedParentProjectFilter = selectedParentProjectFilter;
                }

                var selectedProject = ProjectPicker.SelectedItem as Project;
                if (selectedProject is not null)
                {
                    this.selectedProjectFilter = selectedProject;
                }

                await DismissInputsAsync();
                await Navigation.PushModalAsync(
                    new LanvoLixNavigationPage(
                        new HourEntryPage((HoursEntry)HourEntriesCollectionView.SelectedItem, hourEntries, ViewModel?.SelectedParentProject, ViewModel?.SelectedProject, UpdateAnotherUser)));

                // Clearing runs once the modal has been pushed, which resets the action buttons.
                // The return still passes through finally, so Modify is re-enabled.
                HourEntriesCollectionView.SelectedItem = null;

                return;
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("ValidateUpdate"), "OK");
            }
        }
        finally
        {
            ModifyHoursEntry.IsEnabled = true;
        }
    }

    private async void AddHoursEntry_Clicked(object sender, EventArgs e)
    {
        AddHoursEntry.IsEnabled = false;
        try
        {
            // When project filtering is on, a new entry needs a selected project. Without
            // filtering the entry page opens directly.
            if (ProjectFilterEnabled())
            {
                if (ViewModel.SelectedProject != null)
                {
                    if (ParentProjectPicker.SelectedItem is Project selectedParentProjectFilter)
                    {
                        this.selectedParentProjectFilter = selectedParentProjectFilter;
                    }

                    var selectedProject = ProjectPicker.SelectedItem as Project;
                    if (selectedProject is not null)
                    {
                        this.selectedProjectFilter = selectedProject;
                    }

                    await DismissInputsAsync();
                    await Navigation.PushModalAsync(
                        new LanvoLixNavigationPage(
                            new HourEntryPage(userId, DateTime.Today, hourEntries, ViewModel?.SelectedParentProject, ViewModel?.SelectedProject, false)));
                }
                else
                {
                    await DisplayAlert(L10n.Localize("Add"), L10n.Localize("MustSelectProject"), "OK");
                    return;
                }
            }
            else
            {
                await Navigation.PushModalAsync(
                    new LanvoLixNavigationPage(
                        new HourEntryPage(userId, DateTime.Today, hourEntries, ViewModel?.SelectedParentProject, ViewModel?.SelectedProject, false)));
            }
        }
        finally
        {
            AddHoursEntry.IsEnabled = true;
        }
    }

    async void Timer_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync(nameof(TimerPage));
    }

    private async void Back_Clicked(object sender, EventArgs e)
    {
        // Pops only when a modal is present, so pressing Back on a page shown without a modal does
        // nothing.
        if (Shell.Current.Navigation.ModalStack.Any())
        {
            await Shell.Current.Navigation.PopModalAsync();
        }
    }

    private async void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Keeps start on or before end. Pulling end forward to match start may raise
        // EndDatePicker_DateSelected as well, and that also refreshes. _refreshLock folds the
        // overlapping refreshes together.
        if(StartDatePicker is not null && EndDatePicker is not null && StartDatePicker.Date > EndDatePicker.Date)
        {
            EndDatePicker.Date = StartDatePicker.Date;
        }

        await toggleApprovedPeriodWarning(); 
        await RefreshHourEntriesAsync();
    }

    private async void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Same rule seen from the end date. For example, start 10th and a new end of 5th moves
        // start to the 5th, giving a one-day range.
        if (StartDatePicker.Date > EndDatePicker.Date)
        {
            StartDatePicker.Date = EndDatePicker.Date;
        }
        await toggleApprovedPeriodWarning(); 
        await RefreshHourEntriesAsync();
    }

    private async void HourEntriesCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selected = e.CurrentSelection?.FirstOrDefault() as HoursEntry;
        await ApplyHourEntryActionStateAsync(selected);
    }

    private async Task ApplyHourEntryActionStateAsync(HoursEntry? selected)
    {
        bool itemSelected = selected is not null;

        DeleteHoursEntry.IsVisible = itemSelected;
        ModifyHoursEntry.IsVisible = itemSelected;
        AddHoursEntry.IsVisible = true;

        // Both flags come from the current authorization status, not from the selected argument.
        // Only itemSelected depends on the passed entry.
        bool itemLocked = HourEntryAuthorization.IsSubmitted(HourEntrySelectedAuthorizationStatus());
        bool itemApproved = HourEntryAuthorization.IsApproved(HourEntrySelectedAuthorizationStatus());

        ColorVariables.Initialize();

        if (itemSelected)
        {
            // An unlocked entry offers the submit action and may still be edited. A locked entry
            // shows approved or locked text and disables Modify.
            if (!itemLocked)
            {
                DateHoursEntry.Icon = ColorVariables.CalendarActionDateIconString;
                DateHoursEntry.TextColor = ColorVariables.CalendarActionTextColor;
                DateHoursEntry.SecondaryTextColor = ColorVariables.CalendarActionSecondaryTextColor;
                DateHoursEntry.Title = L10n.Localize("SubmitEntry");
                DateHoursEntry.Subtitle = L10n.Localize("SubmitEntryRequest");
                await SetHourEntryAuthorizationTypeAsync("Submit");
                DateHoursEntry.IsVisible = true;
                ModifyHoursEntry.IsEnabled = true;
            }
            else
            {
                DateHoursEntry.Icon = "attention_lock.svg";
                DateHoursEntry.TextColor = ColorVariables.CalendarActionLockedTextColor;
                DateHoursEntry.SecondaryTextColor = ColorVariables.CalendarActionLockedSecondaryTextColor;
                DateHoursEntry.Title = itemApproved ? L10n.Localize("ApprovedEntry") : L10n.Localize("LockedEntry");
                DateHoursEntry.Subtitle = itemApproved ? L10n.Localize("ApprovedEntryText") : L10n.Localize("LockedEntryText");
                DateHoursEntry.IsVisible = itemLocked;
                ModifyHoursEntry.IsEnabled = false;
                await SetHourEntryAuthorizationTypeAsync("Alert");
            }
        }
        else
        {
            // With nothing selected, Delete and Modify are disabled as well as hidden. Their click
            // handlers set IsEnabled back to true in finally.
            DateHoursEntry.IsVisible = false;
            ModifyHoursEntry.IsEnabled = false;
            DeleteHoursEntry.IsEnabled = false;
        }
    }

    /// <summary>
    /// Runs GetHourEntriesAsync at most once at a time. A call that finds the lock taken sets
    /// _refreshPending and returns at once. It does not queue its own pass.
    /// </summary>
    private async Task RefreshHourEntriesAsync()
    {
        // Serialize refreshes; coalesce simultaneous triggers so only one runs,
        // and any request that arrives mid-refresh schedules one more pass.
        if (!await _refreshLock.WaitAsync(0))
        {
            // The running refresh sees this flag after its current pass and loops again, so a
            // change made mid-refresh is still reloaded. Any number of such calls between two
            // passes add only one more pass.
            _refreshPending = true;
            return;
        }

        try
        {
            do
            {
                // The flag is cleared before the load, not after. A request that lands while
                // GetHourEntriesAsync is awaited then forces one more pass instead of being lost.
                _refreshPending = false;
                await GetHourEntriesAsync();
            }
            while (_refreshPending);
        }
        finally
        {
            // Released in finally so a failing load cannot leave the lock held, which would
            // silently drop every later refresh.
            _refreshLock.Release();
        }
    }

    private async Task DismissInputsAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            ProjectPicker?.Unfocus();
            ParentProjectPicker?.Unfocus();
            StartDatePicker?.Unfocus();
            EndDatePicker?.Unfocus();
        });

        // On iOS a short pause gives the keyboard and picker time to close before navigation or an
        // alert follows.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            await Task.Delay(75);
        }
    }
}
