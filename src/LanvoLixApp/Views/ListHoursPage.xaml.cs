/*
 * Lists one user's hour entries for a chosen date range, optionally narrowed to a parent project
 * and a subproject, and shows their summed time. OnAppearing fills the project pickers, checks
 * whether the range touches an approved period, and then loads the entries. Picker changes, date
 * changes and messenger notifications all reload through RefreshHourEntriesAsync, which lets only
 * one GetHourEntriesAsync run at a time. The load also records which days fall in an approved
 * period, and a selected entry on such a day is shown as locked. Add and modify open HourEntryPage
 * modally after storing the current filter, so the next OnAppearing leaves the pickers as they
 * are.
 */
using EzPasswordValidator.Checks;
using LanvoLix;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using CommunityToolkit.Mvvm.Messaging;
using SolroLia.Models;
using System.Collections.Concurrent;
using System.Net;

namespace LanvoLixApp.Views;

public partial class ListHoursPage : LanvoLixBasePage
{
    /// <summary>
    /// Bound as BindingContext; holds the picker lists and the current parent and subproject
    /// choices that GetHourEntriesAsync filters on.
    /// </summary>
    HoursEntryPageViewModel ViewModel;
    /// <summary>
    /// Comes from the constructor in other-user mode; otherwise OnAppearing reads it from
    /// Preferences, giving an empty string when the key is missing.
    /// </summary>
    string userId;
    /// <summary>
    /// The last filtered list; it is also handed to HourEntryPage on add and modify.
    /// </summary>
    List<HoursEntry> hourEntries = new List<HoursEntry>();
    /// <summary>
    /// True when a manager edits the hours of another user (opened from hour approval).
    /// </summary>
    bool UpdateAnotherUser;
    readonly bool demoMode;
    /// <summary>
    /// Set just before opening an entry page; once this or selectedProjectFilter is non-null,
    /// OnAppearing skips reloading the picker sources.
    /// </summary>
    Project? selectedParentProjectFilter;
    Project? selectedProjectFilter;
    /// <summary>
    /// A count of one makes WaitAsync(0) a non-blocking try-lock for RefreshHourEntriesAsync.
    /// </summary>
    readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Set by a refresh request that finds a load already running; the running loop sees it and
    /// makes one more pass.
    /// </summary>
    bool _refreshPending;
    /// <summary>
    /// Result of the last range check; GetHourEntriesAsync makes per-day lookups only when it is
    /// true, which avoids one service call per day otherwise.
    /// </summary>
    bool inApprovedPeriod;
    /// <summary>
    /// The days of the listed entries that lie in an approved period; their entries are locked.
    /// </summary>
    HashSet<DateTime> approvedDates = new HashSet<DateTime>();

    /// <summary>
    /// The hours of the signed-in user, or in demo mode those of the demo account.
    /// </summary>
    public ListHoursPage(bool demoMode)
    {
        // Assigned before Initialize because Initialize reads it for DemoWarning.
        this.demoMode = demoMode;
        Initialize();
    }

    /// <summary>
    /// The hours of another user within an approval period, for a manager.
    /// </summary>
    public ListHoursPage(UserListItem user, DateTime startDate, DateTime endDate)
    {
        // Must be set before Initialize, which uses it to choose between Back and Timer.
        UpdateAnotherUser = true;
        userId = user.Id.ToString();
        Initialize();
        // Runs after Initialize, because the controls exist only once InitializeComponent has run.
        UserName.Text = WebUtility.HtmlDecode(user.UserName);
        StartDatePicker.Date = startDate;
        EndDatePicker.Date = endDate;
    }

    /// <summary>
    /// Shared setup for both constructors.
    /// </summary>
    void Initialize()
    {
        InitializeComponent();
        ViewModel = new HoursEntryPageViewModel();
        BindingContext = ViewModel;
        // Each item view is built with a reference to this page.
        HourEntriesCollectionView.ItemTemplate = new DataTemplate(() => new HourEntryTemplate(this).LoadDataTemplate());
        Back.IsVisible = UpdateAnotherUser;
        Timer.IsVisible = !UpdateAnotherUser;
        DemoWarning.IsVisible = demoMode;

        // A begin/end save and the timer send PoppedMessage, an hours save sends HourEntrySavedMessage.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) => await RefreshHourEntriesAsync());
        // Because refreshes are coalesced, a burst of these messages causes at most one extra load
        // after the current one.
        WeakReferenceMessenger.Default.Register<HourEntrySavedMessage>(this, async (r, m) => await RefreshHourEntriesAsync());

        ProjectPicker.SelectionChanged += ProjectPicker_SelectionChanged;
        ParentProjectPicker.SelectionChanged += ParentProjectPicker_SelectionChanged;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Signs in with the fixed demo account only when no session exists yet.
        if (demoMode && !await LoginManager.IsLoggedInAsync())
        {
            await LoginManager.Login("admin@demo.example", "<demo-password>");
        }
        if (!UpdateAnotherUser)
        {
            // Read again on every appearance so that a change of signed-in user is picked up;
            // other-user mode keeps the id from the constructor.
            userId = Preferences.Default.Get("UserId", "");
        }

        var org = await OrgCtx.GetAsync();
        // Returning from an entry page keeps the chosen filter.
        if (selectedProjectFilter == null && selectedParentProjectFilter == null)
        {
            // With subprojects enabled, only the parent picker is filled here, and ProjectPicker
            // fills when a parent is chosen; otherwise ProjectPicker takes the flat list and the
            // parent picker is hidden.
            if (org.SubprojectsEnabled)
            {
                ProjectPicker.Placeholder = L10n.Localize("SelectSubProject");
                ParentProjectPicker.Placeholder = L10n.Localize("SelectProject");
                ViewModel.ParentProjects = DecodeNames(await new ProjectService().GetParentProjects());
                ParentProjectPicker.ItemsSource = ViewModel.ParentProjects;
            }
            else
            {
                ProjectPicker.Placeholder = L10n.Localize("SelectProject");
                ParentProjectPicker.IsVisible = false;
                ViewModel.Projects = DecodeNames(await new ProjectService().GetProjects());
                ProjectPicker.ItemsSource = ViewModel.Projects;
            }
        }

        // Runs before the load so inApprovedPeriod is current when GetHourEntriesAsync decides
        // whether to look up approved days.
        await toggleApprovedPeriodWarning();
        await RefreshHourEntriesAsync();
    }

    /// <summary>
    /// Decodes the names in place and returns the same list, so the call can wrap a service result
    /// directly.
    /// </summary>
    static List<Project> DecodeNames(List<Project> projects)
    {
        foreach (var project in projects)
        {
            project.Name = WebUtility.HtmlDecode(project.Name);
        }
        return projects;
    }

    private async void ParentProjectPicker_SelectionChanged(object sender, EventArgs e)
    {
        ViewModel.SelectedParentProject = ParentProjectPicker.SelectedItem as Project;
        // Cleared so the previous parent's subproject no longer filters the entries.
        ViewModel.SelectedProject = null;
        // Clearing the parent gives an empty subproject list rather than a fetch.
        ViewModel.Projects = ViewModel.SelectedParentProject == null
            ? new List<Project>()
            : DecodeNames(await new ProjectService().GetSubProjects(ViewModel.SelectedParentProject.Id));
        ProjectPicker.ItemsSource = ViewModel.Projects;
        await RefreshHourEntriesAsync();
    }

    private async void ProjectPicker_SelectionChanged(object sender, EventArgs e)
    {
        ViewModel.SelectedProject = ProjectPicker.SelectedItem as Project;
        ProjectDescription.Text = ViewModel.SelectedProject?.Description;
        await RefreshHourEntriesAsync();
    }

    bool ProjectFilterEnabled()
    {
        // True only when the key holds exactly "FilterEnabled"; a missing key or any other value
        // means adding does not require a chosen project.
        return Preferences.Default.ContainsKey("ProjectFilterMode") && Preferences.Default.Get("ProjectFilterMode", string.Empty) == "FilterEnabled";
    }

    /// <summary>
    /// A range that touches an approved period cannot be changed: the warning shows and the buttons are disabled.
    /// </summary>
    private async Task toggleApprovedPeriodWarning()
    {
        // Checks the range the pickers show; the result drives the warning banner and the three
        // action buttons.
        inApprovedPeriod = await new HoursEntryService().DateRangeIsInApprovedPeriod(StartDatePicker.Date.Value, EndDatePicker.Date.Value, userId);

        ApprovalPeriodClosed.IsVisible = inApprovedPeriod;
        AddHoursEntry.IsEnabled = !inApprovedPeriod;
        ModifyHoursEntry.IsEnabled = !inApprovedPeriod;
        DeleteHoursEntry.IsEnabled = !inApprovedPeriod;
    }

    /// <summary>
    /// Loads the entries of the date range, filtered on the chosen (parent) project, and their total.
    /// </summary>
    private async Task GetHourEntriesAsync()
    {
        LoadingIndicator.IsVisible = LoadingIndicator.IsRunning = true;
        try
        {
            // Both filters are applied locally after the fetch, so with both chosen an entry must
            // match the parent id and the subproject id.
            var entries = await new HoursEntryService().GetHoursEntriesForPeriod(userId, StartDatePicker.Date.Value, EndDatePicker.Date.Value);

            if (ViewModel.SelectedParentProject != null)
                entries = entries.Where(x => x.ParentProjectId == ViewModel.SelectedParentProject.Id).ToList();
            if (ViewModel.SelectedProject != null)
                entries = entries.Where(x => x.ProjectId == ViewModel.SelectedProject.Id).ToList();

            var dates = new HashSet<DateTime>();
            if (inApprovedPeriod)
            {
                // Using .Date drops the time part, so entries on the same day share one lookup;
                // for example, five entries spread over two days cost two service calls.
                foreach (var date in entries.Select(x => x.Date.Date).Distinct())
                {
                    if (await new HoursEntryService().IsInApprovedPeriod(date, userId))
                        dates.Add(date);
                }
            }
            // A fresh set replaces the old one in a single assignment, so the selection check
            // never sees a half-built set.
            approvedDates = dates;

            hourEntries = entries;
            // The selection is cleared before the source is swapped, so no entry from the old list
            // stays selected.
            HourEntriesCollectionView.SelectedItem = null;
            HourEntriesCollectionView.ItemsSource = hourEntries;

            var total = TimeCalculation.SumHourEntries(hourEntries);
            // Hours and minutes are each padded to two digits; for example, 7 hours 5 minutes
            // shows as "07:05".
            TotalHoursValue.Text = total.Hours.ToString().PadLeft(2, '0') + ":" + total.Minutes.ToString().PadLeft(2, '0');
        }
        finally
        {
            // In finally so the indicator also hides when the service call throws.
            LoadingIndicator.IsVisible = LoadingIndicator.IsRunning = false;
        }
    }

    /// <summary>
    /// An entry on a day of an approved period is locked.
    /// </summary>
    HourEntryAuthorizationStatus HourEntrySelectedAuthorizationStatus()
    {
        // Gives Approved only for a selected entry whose day is in approvedDates; with no
        // selection, or with a day not in the set, it gives Open.
        return HourEntriesCollectionView.SelectedItem is HoursEntry entry && approvedDates.Contains(entry.Date.Date)
            ? HourEntryAuthorizationStatus.Approved
            : HourEntryAuthorizationStatus.Open;
    }

    /// <summary>
    /// No endpoint takes a submission, so the type only names what DateHoursEntry shows.
    /// </summary>
    Task SetHourEntryAuthorizationTypeAsync(string authorizationType)
    {
        // Returns a completed task, so the awaits in ApplyHourEntryActionStateAsync finish at
        // once.
        return Task.CompletedTask;
    }

    private Guid GetSelectedProjectId()
    {
        // Returns Guid.Empty when nothing is picked.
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
        // Disabled while the handler runs so repeated taps cannot start a second delete; finally
        // turns it back on.
        DeleteHoursEntry.IsEnabled = false;
        try
        {
            await DismissInputsAsync();
            if (HourEntriesCollectionView.SelectedItem != null)
            {
                if (await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("DeleteConfirm"), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    HoursEntry hoursEntry = (HoursEntry)HourEntriesCollectionView.SelectedItem;

                    HoursEntryService hoursEntryService = new HoursEntryService();
                    await hoursEntryService.DeleteHoursEntry(hoursEntry.Id);

                    // The deleted entry is deselected before the reload, so the action state does
                    // not point at it.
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
                // Stores the current filter so that OnAppearing, after the modal closes, does not
                // repopulate the pickers.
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
                // Passes the full listed set and the other-user flag along with the selected
                // entry.
                await Navigation.PushModalAsync(
                    new LanvoLixNavigationPage(
                        new HourEntryPage((HoursEntry)HourEntriesCollectionView.SelectedItem, hourEntries, ViewModel?.SelectedParentProject, ViewModel?.SelectedProject, UpdateAnotherUser)));

                HourEntriesCollectionView.SelectedItem = null;

                // The finally block still re-enables the button after this return.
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
            // With filter mode on, a project must be chosen first; with it off, the entry page
            // opens with whatever is selected, including nothing.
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
        // Moves the shell to its Timer menu item; the button shows only when viewing one's own
        // hours.
        await ((AppShell)Shell.Current).ShowMenuItem(MenuItemType.Timer);
    }

    private async void Back_Clicked(object sender, EventArgs e)
    {
        // Closes the modal that presented this page in other-user mode, and only when the modal
        // stack is not empty.
        if (Shell.Current.Navigation.ModalStack.Any())
        {
            await Shell.Current.Navigation.PopModalAsync();
        }
    }

    private async void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Moving the start past the end drags the end along; for example, start 10th and end 8th
        // become 10th to 10th.
        if(StartDatePicker is not null && EndDatePicker is not null && StartDatePicker.Date > EndDatePicker.Date)
        {
            EndDatePicker.Date = StartDatePicker.Date;
        }

        await toggleApprovedPeriodWarning(); 
        await RefreshHourEntriesAsync();
    }

    private async void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // The mirror rule: moving the end before the start pulls the start back to it.
        if (StartDatePicker.Date > EndDatePicker.Date)
        {
            StartDatePicker.Date = EndDatePicker.Date;
        }
        await toggleApprovedPeriodWarning(); 
        await RefreshHourEntriesAsync();
    }

    private async void HourEntriesCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Takes the first current item, or null when the selection is cleared.
        var selected = e.CurrentSelection?.FirstOrDefault() as HoursEntry;
        await ApplyHourEntryActionStateAsync(selected);
    }

    private async Task ApplyHourEntryActionStateAsync(HoursEntry? selected)
    {
        bool itemSelected = selected is not null;

        DeleteHoursEntry.IsVisible = itemSelected;
        ModifyHoursEntry.IsVisible = itemSelected;
        AddHoursEntry.IsVisible = true;

        // Both flags come from HourEntrySelectedAuthorizationStatus, which gives only Approved or
        // Open.
        bool itemLocked = HourEntryAuthorization.IsSubmitted(HourEntrySelectedAuthorizationStatus());
        bool itemApproved = HourEntryAuthorization.IsApproved(HourEntrySelectedAuthorizationStatus());

        // Run before the color values below are read.
        ColorVariables.Initialize();

        if (itemSelected)
        {
            // An unlocked entry offers the submit action and allows editing.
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
                // A locked entry shows the lock banner and disables editing; its wording depends
                // on whether the status counts as approved.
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
            // With nothing selected, the banner hides and modify and delete are disabled.
            DateHoursEntry.IsVisible = false;
            ModifyHoursEntry.IsEnabled = false;
            DeleteHoursEntry.IsEnabled = false;
        }
    }

    private async Task RefreshHourEntriesAsync()
    {
        // Serialize refreshes; coalesce simultaneous triggers so only one runs,
        // and any request that arrives mid-refresh schedules one more pass.
        if (!await _refreshLock.WaitAsync(0))
        {
            _refreshPending = true;
            return;
        }

        try
        {
            do
            {
                // Cleared at the start of each pass, so only requests that arrive during this load
                // cause another loop.
                _refreshPending = false;
                await GetHourEntriesAsync();
            }
            while (_refreshPending);
        }
        finally
        {
            // Released in finally so that a failed load does not block every later refresh.
            _refreshLock.Release();
        }
    }

    private async Task DismissInputsAsync()
    {
        // Unfocusing touches UI controls, so it is marshalled to the main thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            ProjectPicker?.Unfocus();
            ParentProjectPicker?.Unfocus();
            StartDatePicker?.Unfocus();
            EndDatePicker?.Unfocus();
        });

        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // On iOS only, a short pause gives the unfocus time to take effect before the caller
            // goes on to an alert or a modal push.
            await Task.Delay(75);
        }
    }
}
