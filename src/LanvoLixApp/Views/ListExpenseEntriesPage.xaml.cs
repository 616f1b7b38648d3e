/*
 * Lists the signed-in user's expense lines for the range set by two date pickers, and lets the
 * user add, edit or delete the selected line or open its receipts. The list reloads when the page
 * appears, on each date change, after a delete, and whenever a PoppedMessage arrives. Each reload
 * on appearing or on a date change first checks the range against approved periods; a range that
 * falls in one disables the change buttons. The user id comes from the "UserId" preference.
 */
using LanvoLix;
using LanvoLix.Services;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Views;

/// <summary>
/// The user's expense lines between two dates, with add, update, delete and their receipts.
/// </summary>
public partial class ListExpenseEntriesPage : LanvoLixBasePage
{
    /// <summary>
    /// Created once; RefreshList replaces its collection on each reload instead of editing it.
    /// </summary>
    private ExpenseItemPageViewModel ViewModel;

    public ListExpenseEntriesPage()
    {
        InitializeComponent();
        ViewModel = new ExpenseItemPageViewModel();
        BindingContext = ViewModel;

        // Any PoppedMessage from any page reloads the list, such as the one sent when the edit
        // page closes; the weak messenger does not keep the page alive.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) =>
        {
            await RefreshList();
        });
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // A signed-out user gets a new AppShell as the window's page, and nothing is loaded.
        if (!await LoginManager.IsLoggedInAsync())
        {
            if (Application.Current?.Windows.FirstOrDefault() is { } window)
                window.Page = new AppShell();
            return;
        }

        await toggleApprovedPeriodWarning();
        await RefreshList();
    }

    /// <summary>
    /// Disables the buttons while the chosen range lies in an approved period.
    /// </summary>
    private async Task toggleApprovedPeriodWarning()
    {
        var userId = Preferences.Default.Get("UserId", "");
        // Both pickers must hold a date, since Value throws on a null one.
        var inApprovedPeriod = await new HoursEntryService().DateRangeIsInApprovedPeriod(startDatePicker.Date.Value, endDatePicker.Date.Value, userId);

        InApprovedPeriodWarning.IsVisible = inApprovedPeriod;
        AddExpenseItemEntry.IsEnabled = !inApprovedPeriod;
        ModifyExpenseItemEntry.IsEnabled = !inApprovedPeriod;
        DeleteExpenseItemEntry.IsEnabled = !inApprovedPeriod;
    }

    private async Task RefreshList()
    {
        // The preference must hold a Guid string; the empty default makes the Guid constructor
        // throw a FormatException.
        var applicationUserId = new Guid(Preferences.Default.Get("UserId", ""));
        var entries = await new ExpenseEntryService().GetExpenseItemEntries(startDatePicker.Date.Value, endDatePicker.Date.Value, applicationUserId);
        ViewModel.ExpenseItemEntries = new ObservableCollection<ExpenseItemEntry>(entries);

        // The selection is cleared before the new source is set, so Modify, Delete and Receipts
        // cannot act on a row from the old list.
        ExpenseItemEntries.SelectedItem = null;
        ExpenseItemEntries.ItemsSource = ViewModel.ExpenseItemEntries;
    }

    private async void AddExpenseItemEntry_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ExpenseEntryPage()));
    }

    private async void ModifyExpenseItemEntry_Clicked(object sender, EventArgs e)
    {
        // Editing needs a selected row; without one, only an alert is shown.
        if (ExpenseItemEntries.SelectedItem is ExpenseItemEntry selectedEntry)
            await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ExpenseEntryPage(selectedEntry)));
        else
            await DisplayAlert(L10n.Localize("Update"), L10n.Localize("ValidateUpdate"), "OK");
    }

    private async void DeleteExpenseItemEntry_Clicked(object sender, EventArgs e)
    {
        if (ExpenseItemEntries.SelectedItem is ExpenseItemEntry selectedEntry)
        {
            // Deletes only after the user confirms, then reloads so that the removed line leaves
            // the list.
            if (await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("DeleteConfirmation"), L10n.Localize("Yes"), L10n.Localize("No")))
            {
                await new ExpenseEntryService().DeleteExpenseItemEntry(selectedEntry.Id);
                await RefreshList();
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("ValidateDelete"), "OK");
        }
    }

    /// <summary>
    /// The receipts page reads the chosen expense line from NavigationService.
    /// </summary>
    private async void Receipts_Clicked(object sender, EventArgs e)
    {
        if (ExpenseItemEntries.SelectedItem is ExpenseItemEntry selectedEntry)
        {
            // Set before navigating because the receipts page reads it once, in its constructor.
            NavigationService.ExpenseItemEntry = selectedEntry;
            await Shell.Current.GoToAsync("managereceipts");
        }
        else
        {
            await DisplayAlert(L10n.Localize("Receipts"), L10n.Localize("ValidateUpdate"), "OK");
        }
    }

    private async void startDatePicker_DateSelected(object sender, EventArgs e)
    {
        // Keeps start no later than end. A start after the end moves the end up to it: start on
        // day 10 with end on day 5 gives day 10 to day 10.
        if (startDatePicker.Date > endDatePicker.Date)
            endDatePicker.Date = startDatePicker.Date;

        await toggleApprovedPeriodWarning();
        await RefreshList();
    }

    private async void endDatePicker_DateSelected(object sender, EventArgs e)
    {
        // The mirror rule: an end before the start pulls the start back to the end.
        if (startDatePicker.Date > endDatePicker.Date)
            startDatePicker.Date = endDatePicker.Date;

        await toggleApprovedPeriodWarning();
        await RefreshList();
    }
}
