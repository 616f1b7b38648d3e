/*
 * Runs one numbered server-side timer slot. It loads parent project, project, activity and hourly
 * rate lists into pickers, then restores that slot's timer from the timer service when the page
 * first appears and again each time it reappears. Taps on the start, pause, cancel and stop images
 * call the timer service. Each change of state rebuilds a three-column button grid and locks or
 * unlocks the pickers, and the local GlobalTimerState decides what a tap does. Elapsed time comes
 * from the server as an "hh:mm:ss" string and is then advanced locally once a second while the
 * page is visible and running. Stopping hands a Timer to a modal save page instead of saving here.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using SolroLia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LanvoLix
{
    /// <summary>
    /// One instance serves one timer slot, identified by the sequence number given to the
    /// constructor. Picker selections are turned back into ids by matching the displayed name
    /// against the cached lists, so the first item with a duplicate name always wins.
    /// </summary>
    public class TimerPage : LanvoLixBasePage
    {
        /// <summary>
        /// Local mirror of the timer state. It is the value that ImageStart_Tapped, Validate,
        /// SetActivityPickerTitle and the tick handler consult, so every state method updates it
        /// before touching the UI.
        /// </summary>
        private GlobalTimerState state = new GlobalTimerState();
        /// <summary>
        /// Holds either the top-level projects or the subprojects of the selected parent.
        /// FillSubProjectsDropdownList overwrites it, and names are HTML-decoded in place before
        /// they are shown or matched.
        /// </summary>
        private List<Services.Project> projects;
        /// <summary>
        /// Parent projects shown in parentProjectPicker. Filled once during setup and used only to
        /// resolve the selected parent name to an id.
        /// </summary>
        private List<Services.Project> parentProjects;
        /// <summary>
        /// Activities of the project most recently passed to FillActivityDropdownList.
        /// GetSelectedActivityId and SetActivityPickerSelectedItem match names against this list.
        /// </summary>
        private List<Models.Activity2> activities;
        private Picker projectPicker;
        private Picker parentProjectPicker;
        private Label progressLabel;
        private Picker activityPicker;
        private Picker hourlyRatePicker;
        private Label stateLabel;
        private Grid buttonGrid;
        private Image imageStart;
        private Image imagePause;
        private Image imageStop;
        private Image imageCancel;
        /// <summary>
        /// Server id of the timer this page controls. It is set when a paused or running timer is
        /// restored and when a new timer is accepted, and it is used by pause, continue, cancel,
        /// progress and start-time updates.
        /// </summary>
        private Guid currentTimerId;
        /// <summary>
        /// Local elapsed counter. It is seeded from the server progress string (or zero for a new
        /// timer) and advanced one second per tick.
        /// </summary>
        private TimeSpan TimerTimeElapsed;
        /// <summary>
        /// On iOS the layout uses these two plain buttons. backButton and updateStartTimeButton are
        /// still created there and have their visibility toggled, but they are only placed in the
        /// non-iOS layout.
        /// </summary>
        private Button iOSBackButton;
        private Button iOSUpdateStartTimeButton;
        private Button backButton;
        private Button updateStartTimeButton;
        private List<HourlyRate> hourlyRates;
        /// <summary>
        /// Only used by StopAndSaveTimer to wrap building the Timer and opening the save page.
        /// </summary>
        private object timerServicesLock = new object();
        /// <summary>
        /// Slot number. It is passed to GetTimer, shown in the header as "Timer N" and stored on
        /// newly started timers.
        /// </summary>
        private int sequence = 0;
        /// <summary>
        /// Created lazily by StartProgressTimer and reused for the lifetime of the page, so the
        /// Tick handler is attached only once.
        /// </summary>
        private IDispatcherTimer _progressTimer;
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing. The tick handler stops the timer when
        /// this is false.
        /// </summary>
        private bool _isPageVisible;
        /// <summary>
        /// Window after a start or continue during which pause taps are ignored and the pause image
        /// is disabled.
        /// </summary>
        private static readonly TimeSpan _toggleCooldown = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Binary semaphore shared by the start, pause and stop tap handlers. They call
        /// WaitAsync(0), so a tap while another is still being handled returns at once instead of
        /// queueing.
        /// </summary>
        private readonly SemaphoreSlim _startGate = new(1, 1);
        /// <summary>
        /// MinValue makes InToggleCooldown false until the first start or continue.
        /// </summary>
        private DateTime _lastStartOrContinueUtc = DateTime.MinValue;
        /// <summary>
        /// Set while code changes a picker selection or clears its items, so the
        /// SelectedIndexChanged handlers do not reload dependent lists a second time.
        /// </summary>
        private bool _suppressParentProjectChanged;
        private bool _suppressProjectChanged;
        /// <summary>
        /// Distinguishes the first appearance, which builds the whole UI, from later ones, which
        /// only re-read the timer state.
        /// </summary>
        private bool _uiInitialized;
        /// <summary>
        /// Re-entrancy flag for RefreshTimerStateOnly. A call made while one is in progress is
        /// dropped, not queued.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Stores the slot number only. The UI is built later in OnAppearing. Setting UserAppTheme
        /// on Application.Current forces the light theme for the whole app, not just this page.
        /// </summary>
        public TimerPage(int sequence)
        {
            this.sequence = sequence;
            Application.Current.UserAppTheme = AppTheme.Light;
        }

        /// <summary>
        /// Runs as async void, so exceptions from setup or refresh are not returned to a caller.
        /// The spinner is cleared in finally either way. _uiInitialized is set only after
        /// SetupPageUI completes, so a failed setup is retried on the next appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _isPageVisible = true;

            if (!_uiInitialized)
            {
                ShowSpinner = true;
                try
                {
                    await SetupPageUI();
                    _uiInitialized = true;
                }
                finally
                {
                    ShowSpinner = false;
                }
            }
            else
            {
                ShowSpinner = true;
                try
                {
                    await RefreshTimerStateOnly();
                }
                finally
                {
                    ShowSpinner = false;
                }
            }

            // Resumes the one-second ticking after returning to the page. StartProgressTimer only
            // starts a timer that is not already running, so it is harmless when the restore path
            // already started it.
            if (state.GetState() == TimerState.Running)
                StartProgressTimer();
        }

        /// <summary>
        /// Used on later appearances. It re-reads the organisation and the server timer and
        /// reapplies the state to the existing pickers and buttons without rebuilding the layout or
        /// the project lists.
        /// </summary>
        private async Task RefreshTimerStateOnly()
        {
            if (_loading) return;
            _loading = true;
            try
            {
                var org = await OrgCtx.GetAsync();
                await SetTimerPageStateOnPageInit(org);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// True for two seconds after the last start or continue. For example, a start at
        /// 10:00:00.0 followed by a pause tap at 10:00:01.5 gives 1.5 s &lt; 2 s, so the tap is
        /// ignored. A tap at 10:00:02.0 passes.
        /// </summary>
        private bool InToggleCooldown() => DateTime.UtcNow - _lastStartOrContinueUtc < _toggleCooldown;

        /// <summary>
        /// Decodes HTML entities in the rate names, then rebuilds the picker with a localized None
        /// entry at index 0 followed by the rates in service order. Clearing first means repeated
        /// calls do not duplicate items.
        /// </summary>
        async Task FillHourlyRateDropdownList()
        {
            hourlyRates = await new Services.HourlyRateService().GetHourlyRates();
            foreach (var hourlyRate in hourlyRates)
            {
                hourlyRate.Name = System.Net.WebUtility.HtmlDecode(hourlyRate.Name);
            }
            hourlyRatePicker.Items.Clear();
            string noneString = L10n.Localize("None");
            hourlyRatePicker.Items.Add(noneString);

            foreach (var hourlyRate in hourlyRates)
            {
                hourlyRatePicker.Items.Add(hourlyRate.Name);
            }
        }

        /// <summary>
        /// Builds every control before restoring state, because SetTimerPageStateOnPageInit touches
        /// the pickers, labels and buttonGrid. The lists are filled before the SelectedIndexChanged
        /// handlers are attached, so the initial fills do not trigger activity or subproject
        /// reloads.
        /// </summary>
        private async Task SetupPageUI()
        {
            var org = await OrgCtx.GetAsync();

            NavigationPage.SetTitleView(this, new PageTitle());

            projectPicker = new Picker { Title = L10n.Localize("SelectProject") };
            projectPicker.VerticalOptions = LayoutOptions.Center;

            parentProjectPicker = new Picker { Title = L10n.Localize("SelectProject") };
            parentProjectPicker.VerticalOptions = LayoutOptions.Center;

            activityPicker = new Picker { Title = L10n.Localize("SelectActivity") };
            activityPicker.VerticalOptions = LayoutOptions.Center;
            // Until a project is chosen, the activity picker holds only None.
            // FillActivityDropdownList replaces this once a project id is known.
            activityPicker.Items.Add(L10n.Localize("None"));

            hourlyRatePicker = new Picker { Title = L10n.Localize("SelectHourlyRate") };
            hourlyRatePicker.VerticalOptions = LayoutOptions.Center;

            // Controls visibility only. The rates are still loaded below, and a restored timer's
            // rate is still selected, even when the picker is hidden.
            if (org.HourlyRatesEnabled)
                hourlyRatePicker.IsVisible = true;
            else
                hourlyRatePicker.IsVisible = false;

            progressLabel = new Label { Text = "00.00.00", TextColor = Colors.DarkGray, FontSize = 48, HorizontalTextAlignment = TextAlignment.Center };

            stateLabel = new Label { Text = "", Scale = 1, TextColor = Colors.DarkGray, HorizontalTextAlignment = TextAlignment.Center };

            // With subprojects enabled, the project picker lists the subprojects of the selected
            // parent. At this point the parent picker has no selection, so
            // GetSelectedParentProjectId yields Guid.Empty (never null) and the subproject list is
            // requested for that id.
            if (org.SubprojectsEnabled)
            {
                parentProjectPicker.IsVisible = true;
                projectPicker.Title = L10n.Localize("SelectSubProject");
                await FillParentProjectDropdownList();
                await FillSubProjectsDropdownList(GetSelectedParentProjectId());
            }
            else
            {
                projectPicker.Title = L10n.Localize("SelectProject");
                parentProjectPicker.IsVisible = false;
                await FillProjectDropdownList();
            }

            await FillHourlyRateDropdownList();

            // Attached only after the initial fills, so the fills above do not fire these
            // handlers.
            projectPicker.SelectedIndexChanged += ProjectPicker_SelectedIndexChanged;
            parentProjectPicker.SelectedIndexChanged += ParentProjectPicker_SelectedIndexChanged;

            // Creates the four images and their tap handlers, so the enable helpers have
            // instances. Each state method recreates the images again when it rebuilds the grid.
            InitializeStartImage();
            InitializeCancelImage();
            InitializeStopImage();
            InitializePauseImage();

            // Three equal star columns. Row 0 holds the action images and row 1 their captions,
            // and each SetButtonsTo*State method clears and refills it.
            buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) }
                }
            };

            // Back-Button
            backButton = new Button { Text = L10n.Localize("Back") };
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            backButton.Margin = new Thickness(10, 10, 10, 5);

            // Update Start Time Button
            updateStartTimeButton = new Button { Text = L10n.Localize("UpdateStartTime") };
            updateStartTimeButton.Clicked += UpdateStartTimeButton_Clicked;
            updateStartTimeButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            updateStartTimeButton.Margin = new Thickness(10, 0, 10, 10);
            // Hidden until a timer is running or paused. The state methods and StartNewTimer
            // toggle it.
            updateStartTimeButton.IsVisible = false;
            updateStartTimeButton.IsEnabled = false;
            View content;

            // iOS gets a Grid with nine auto-height rows and its own back and update buttons.
            // iOSUpdateStartTimeButton is always visible and only its IsEnabled changes. The other
            // platforms use a StackLayout holding backButton and updateStartTimeButton.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                iOSBackButton = new();
                iOSBackButton.Text = L10n.Localize("Back");
                iOSBackButton.Clicked += IOSBackButton_Clicked;

                iOSUpdateStartTimeButton = new();
                iOSUpdateStartTimeButton.Text = L10n.Localize("UpdateStartTime");
                iOSUpdateStartTimeButton.Clicked += UpdateStartTimeButton_Clicked;
                iOSUpdateStartTimeButton.IsEnabled = false;

                content = new Grid
                {
                    Padding = 10,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Header text is the localized word for timer followed by the slot number, for
                // example "Timer 2".
                var timerHeader = new ContentView { Content = new Label { Text = $"{L10n.Localize("Timer")} {this.sequence.ToString()}", FontSize = 20, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center }, Padding = 10 };
                Grid.SetRow(timerHeader, 0);
                ((Grid)content).Children.Add(timerHeader);

                var pickers = new StackLayout
                {
                    Children = { parentProjectPicker, projectPicker, activityPicker, hourlyRatePicker }
                };
                Grid.SetRow(pickers, 1);
                ((Grid)content).Children.Add(pickers);

                Grid.SetRow(progressLabel, 2);
                ((Grid)content).Children.Add(progressLabel);

                var stateHeader = new ContentView { Content = stateLabel, Padding = 10 };
                Grid.SetRow(stateHeader, 3);
                ((Grid)content).Children.Add(stateHeader);

                Grid.SetRow(buttonGrid, 4);
                ((Grid)content).Children.Add(buttonGrid);

                var lblServerInfo = new Label { Text = L10n.Localize("TimerRunsOnServer"), Scale = 0.6, TextColor = Colors.Gray };
                Grid.SetRow(lblServerInfo, 5);
                ((Grid)content).Children.Add(lblServerInfo);

                var lblTimerRemovalInfo = new Label { Text = L10n.Localize("TimersOlderThanOneWeekWillBeRemoved"), Scale = 0.6, TextColor = Colors.Gray};
                Grid.SetRow(lblTimerRemovalInfo, 6);
                ((Grid)content).Children.Add(lblTimerRemovalInfo);

                Grid.SetRow(iOSBackButton, 7);
                ((Grid)content).Children.Add(iOSBackButton);

                Grid.SetRow(iOSUpdateStartTimeButton, 8);
                ((Grid)content).Children.Add(iOSUpdateStartTimeButton);
            }
            else
            {
                // Same order of elements as the iOS grid, with backButton and
                // updateStartTimeButton at the end in place of the iOS-only buttons.
                content = new StackLayout
                {
                    Spacing = 3,
                    Children =
                    {
                        new ContentView { Content = new Label { Text = $"{L10n.Localize("Timer")} {this.sequence.ToString()}", FontSize = 20, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center }, Padding = 10 },
                        new StackLayout { Spacing = 3, Children = { parentProjectPicker, projectPicker, activityPicker, hourlyRatePicker } },
                        new ContentView { Content = progressLabel, Padding = 10 },
                        stateLabel,
                        buttonGrid,
                        new Label { Text = $"{L10n.Localize("TimerRunsOnServer")}", Scale = 0.8, TextColor = Colors.Gray},
                        new Label { Text = $"{L10n.Localize("TimersOlderThanOneWeekWillBeRemoved")}", Scale = 0.8, TextColor = Colors.Gray},
                        backButton,
                        updateStartTimeButton
                    }
                };
            }

            var scrollView = new ScrollView
            {
                Content = content
            };
            // The scroll view is wrapped by the base page's loading overlay so ShowSpinner can
            // display over it. Theme colors are applied after Content is assigned so they reach
            // the whole tree.
            Content = GetOverlayLoadingIndicator(scrollView);
            
            // Apply theme colors using helper
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);
            // Restoring state comes last because it selects picker items and rebuilds buttonGrid,
            // both of which must exist by now.
            await SetTimerPageStateOnPageInit(org);
        }

        /// <summary>
        /// Both back handlers lead to the same navigation. On non-iOS this one is wired to
        /// backButton.
        /// </summary>
        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            await NavigateBackToAddHoursPage();

        }

        /// <summary>
        /// iOS counterpart of BackButton_Clicked.
        /// </summary>
        private async void IOSBackButton_Clicked(object sender, EventArgs e)
        {
            await NavigateBackToAddHoursPage();
        }

        /// <summary>
        /// Lets the user move the start of the current timer to an earlier time today. The chosen
        /// time of day is added to today's local date. For example, choosing 08:30 at 11:00 gives
        /// today 08:30, which passes. Choosing 13:00 at 11:00 lies in the future and is rejected.
        /// </summary>
        private async void UpdateStartTimeButton_Clicked(object sender, EventArgs e)
        {
            var timePickerModal = new LanvoLix.TimePickerModalPage(DateTime.Now.TimeOfDay);
            var selectedTime = await timePickerModal.ShowAsync(this.Navigation);

            if (selectedTime.HasValue)
            {
                var newStartTime = DateTimeOffset.Now.Date.Add(selectedTime.Value);
                // The date can only differ from today if the picker returns a span of 24 hours or
                // more, because the value is built on today's midnight.
                if (newStartTime.Date != DateTime.Today)
                {
                    await DisplayAlert(L10n.Localize("Timer"), L10n.Localize("NewStartTimeMustBeToday"), "OK");
                    return;
                }
                else if (newStartTime > DateTime.Now)
                {
                    await DisplayAlert(L10n.Localize("Timer"), L10n.Localize("NewStartTimeMustBeInThePast"), "OK");
                    return;
                }

                Services.TimerService timerService = new Services.TimerService();
                try
                {
                    await timerService.UpdateStartTime(currentTimerId, newStartTime);
                    // Re-reads the progress from the server after the change.
                    // StartUpdatingProgressLabel does this only when the state is Running, so a
                    // paused timer's label is not refreshed here.
                    await StartUpdatingProgressLabel(false);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                }
            }
        }

        /// <summary>
        /// Maps the server's timer for this slot onto the page. A null timer changes nothing. An
        /// empty id resets to the start layout. Paused restores the selections and progress without
        /// ticking. Running first checks that the project (and parent) are still active and
        /// otherwise cancels. Any other state leaves the page unchanged.
        /// </summary>
        private async Task SetTimerPageStateOnPageInit(Organisation org)
        {
            Timer timer = await new Services.TimerService().GetTimer(sequence);
            if (timer != null)
            {
                if (timer.Id == Guid.Empty)
                {
                    // There is no Timer in database for this sequence
                    SetButtonsToInitialState();
                }
                else if (timer.State == TimerState.Paused)
                {
                    // Order matters: selecting the parent reloads the subproject list into
                    // projects, selecting the project loads activities, and only then can the
                    // activity name be matched.
                    if (org.SubprojectsEnabled)
                        await SetParentProjectPickerSelectedItem(timer.ParentProjectId);

                    await SetProjectPickerSelectedItem(timer.ProjectId);
                    SetActivityPickerSelectedItem(timer.ActivityId);
                    await SetHourlyRatePickerSelectedItem(timer.HourlyRateId);
                    this.currentTimerId = timer.Id;
                    SetButtonsToPausedState();

                    // Paused timers show the server progress once. No ticking starts because the
                    // state is Paused.
                    string progress = await new Services.TimerService().GetProgress(currentTimerId);
                    if (!String.IsNullOrEmpty(progress))
                    {
                        progressLabel.Text = progress;
                    }
                }
                else if (timer.State == TimerState.Running)
                {
                    if (org.SubprojectsEnabled)
                    {
                        // Fetches parent projects fresh, into a local that shadows the field, to
                        // read their Active flag. If the timer's parent is not in that list,
                        // neither branch below runs and the page keeps its current layout.
                        var parentProjects = await new Services.ProjectService().GetParentProjects();
                        var currentParentProject = parentProjects.Where(p => p.Id == timer?.ParentProjectId).FirstOrDefault();
                        if (currentParentProject != null)
                        {
                            var subProjects = await new Services.ProjectService().GetSubProjects(currentParentProject.Id);
                            var timerSubproject = subProjects.Where(p => p.Id == timer.ProjectId).FirstOrDefault();

                            // Projekt oder Subprojekt ist nicht aktiv
                            if (currentParentProject?.Active == false || timerSubproject?.Active != true || currentParentProject == null)
                            {
                                await SetCancelledTimerSettings(org, timer);
                            }
                            else
                            {
                                // Selecting the parent first refills the projects list with its
                                // subprojects, which SetRunningTimerSettings then searches for the
                                // timer's project.
                                await SetParentProjectPickerSelectedItem(timer.ParentProjectId);
                                await SetRunningTimerSettings(timer);
                            }
                        }
                    }
                    else // only projects
                    {
                        // Without subprojects, the timer is cancelled when its project is missing
                        // (null?.Active != true) or inactive.
                        var projects = await new Services.ProjectService().GetProjects2();
                        var timerProject = projects.Where(p => p.Id == timer.ProjectId).FirstOrDefault();
                        if (timerProject?.Active != true)
                        {
                            await SetCancelledTimerSettings(org, timer);

                        }
                        else
                            await SetRunningTimerSettings(timer);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the timer on the server, navigates back to the add-hours page, then reruns the
        /// restore so the page shows whatever the server now reports for this slot.
        /// </summary>
        private async Task SetCancelledTimerSettings(Organisation org, Timer timer)
        {
            currentTimerId = timer.Id;
            await CancelTimer();
            await SetTimerPageStateOnPageInit(org);
        }

        /// <summary>
        /// The state is switched to Running before StartUpdatingProgressLabel, because that method
        /// loads progress and starts ticking only when the state is already Running.
        /// </summary>
        private async Task SetRunningTimerSettings(Timer timer)
        {
            await SetProjectPickerSelectedItem(timer.ProjectId);
            SetActivityPickerSelectedItem(timer.ActivityId);
            await SetHourlyRatePickerSelectedItem(timer.HourlyRateId);
            this.currentTimerId = timer.Id;
            SetButtonsToRunningState();
            await StartUpdatingProgressLabel(false);
            updateStartTimeButton.IsVisible = true;
            updateStartTimeButton.IsEnabled = true;
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                // Enabled through MainThread so the change is applied on the UI thread.
                MainThread.BeginInvokeOnMainThread(() => iOSUpdateStartTimeButton.IsEnabled = true);
            }
        }

        /// <summary>
        /// Selects the first picker item whose text equals the cached project name. An id not in
        /// projects, or a name not in the picker, leaves the selection unchanged. The suppress flag
        /// keeps the change handler from loading activities, and this method then loads them itself
        /// and awaits it, so callers can select an activity next.
        /// </summary>
        private async Task SetProjectPickerSelectedItem(Guid projectId)
        {
            _suppressProjectChanged = true;
            try
            {
                string? projectName = projects?.Where(p => p.Id == projectId)?.FirstOrDefault()?.Name;
                var idx = 0;
                if (projectPicker != null)
                {
                    foreach (string item in projectPicker.Items)
                    {
                        if (item == projectName)
                        {
                            projectPicker.SelectedIndex = idx;
                            break;
                        }
                        idx++;
                    }
                }
            }
            finally
            {
                _suppressProjectChanged = false;
            }

            // Uses the id passed in, so activities load for the requested project even when no
            // picker item was matched.
            await FillActivityDropdownList(projectId);
        }

        /// <summary>
        /// Same name-matching as SetProjectPickerSelectedItem. Afterwards it refills the
        /// subprojects of the given parent, replacing the projects list that the project selection
        /// will search.
        /// </summary>
        private async Task SetParentProjectPickerSelectedItem(Guid? parentProjectId)
        {
            _suppressParentProjectChanged = true;
            try
            {
                string? parentProjectName = parentProjects?.Where(p => p.Id == parentProjectId)?.FirstOrDefault()?.Name;
                var idx = 0;
                if (parentProjectPicker != null)
                {
                    foreach (string item in parentProjectPicker.Items)
                    {
                        if (item == parentProjectName)
                        {
                            parentProjectPicker.SelectedIndex = idx;
                            break;
                        }
                        idx++;
                    }
                }
            }
            finally
            {
                _suppressParentProjectChanged = false;
            }

            await FillSubProjectsDropdownList(parentProjectId);
        }

        /// <summary>
        /// Does nothing until activities have been loaded. With an id, it selects the first picker
        /// item with that activity's name. Without one, it selects None. If the list has no None
        /// item (activity entry required), IndexOf gives -1 and the selection is cleared.
        /// </summary>
        private void SetActivityPickerSelectedItem(Guid? activityId)
        {
            if (activities != null && activityId != null && activityId != Guid.Empty)
            {
                var activityName = activities.Where(a => a.Id == activityId).FirstOrDefault().Name;
                var activityItemIndex = 0;
                foreach (var activity in activityPicker.Items)
                {
                    if (activity == activityName)
                    {
                        activityPicker.SelectedIndex = activityItemIndex;
                        break;
                    }
                    activityItemIndex++;
                }
            }
            else if (activities != null)
            {
                // A timer without an activity shows None, not the default first activity.
                activityPicker.SelectedIndex = activityPicker.Items.IndexOf(L10n.Localize("None"));
            }
        }

        /// <summary>
        /// Loads the rate list on demand if it is still null. A null or empty id leaves the current
        /// selection as it is rather than choosing None.
        /// </summary>
        private async Task SetHourlyRatePickerSelectedItem(Guid? hourlyRateId)
        {
            if (hourlyRateId != null && hourlyRateId != Guid.Empty)
            {
                if (hourlyRates == null)
                {
                    await FillHourlyRateDropdownList();
                }

                var hourlyRateName = hourlyRates.Where(a => a.Id == hourlyRateId).FirstOrDefault().Name;
                var hourlyRateItemIndex = 0;

                foreach (var hourlyRate in hourlyRatePicker.Items)
                {
                    if (hourlyRate == hourlyRateName)
                    {
                        hourlyRatePicker.SelectedIndex = hourlyRateItemIndex;
                        break;
                    }
                    hourlyRateItemIndex++;
                }
            }
        }

        /// <summary>
        /// Each call builds a new image and tap recognizer and replaces the field. The state
        /// methods call these while rebuilding the grid, so the field refers to the image just
        /// added.
        /// </summary>
        private Image InitializeStartImage()
        {
            this.imageStart = new Image();
            imageStart.Source = "play.png";
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageStart_Tapped;
            imageStart.GestureRecognizers.Add(tapGestureRecognizer);
            return this.imageStart;
        }

        private Image InitializeStopImage()
        {
            this.imageStop = new Image();
            imageStop.Source = "stop.png";
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageStop_Tapped;
            imageStop.GestureRecognizers.Add(tapGestureRecognizer);
            return this.imageStop;
        }

        private Image InitializePauseImage()
        {
            this.imagePause = new Image();
            imagePause.Source = "pause.png";
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImagePause_Tapped;
            imagePause.GestureRecognizers.Add(tapGestureRecognizer);
            return this.imagePause;
        }

        private Image InitializeCancelImage()
        {
            this.imageCancel = new Image();
            imageCancel.Source = "delete.png";
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageCancel_Tapped;
            imageCancel.GestureRecognizers.Add(tapGestureRecognizer);
            return this.imageCancel;
        }

        /// <summary>
        /// A locked picker with no activity shows a blank title while a timer is running or paused,
        /// instead of a prompt the user cannot act on. In every other case the prompt is shown.
        /// </summary>
        private void SetActivityPickerTitle()
        {
            if (activityPicker.SelectedIndex == -1)
            {
                if (state.GetState() == TimerState.Running || state.GetState() == TimerState.Paused)
                {
                    activityPicker.Title = "";
                }
                else
                {
                    activityPicker.Title = L10n.Localize("SelectActivity");
                }
            }
            else
            {
                activityPicker.Title = L10n.Localize("SelectActivity");
            }
        }

        /// <summary>
        /// Start layout: state Finished, project, activity and rate selections cleared, and Start,
        /// Cancel and Stop shown with only Start enabled. All pickers are unlocked. The parent
        /// picker's selection is left as it is.
        /// </summary>
        private void SetButtonsToInitialState()
        {
            state.UpdateState(TimerState.Finished);
            SetActivityPickerTitle();
            projectPicker.SelectedIndex = -1;
            activityPicker.SelectedIndex = -1;
            hourlyRatePicker.SelectedIndex = -1;

            stateLabel.Text = "";
            progressLabel.Text = "00:00:00";
            buttonGrid.Children.Clear();
            buttonGrid.Add(InitializeStartImage(), 0, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Start"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);

            imageStartEnable(true);
            imageCancelEnable(false);
            imageStopEnable(false);
            imagePauseEnable(false);
            updateStartTimeButton.IsVisible = false;
            updateStartTimeButton.IsEnabled = false;

            parentProjectPicker.IsEnabled = true;
            projectPicker.IsEnabled = true;
            activityPicker.IsEnabled = true;
            hourlyRatePicker.IsEnabled = true;
        }

        /// <summary>
        /// Outside WinUI, IsEnabled on the image blocks its taps. The WinUI branch adds or removes
        /// the tap recognizer instead, as the existing comment explains.
        /// </summary>
        private void imageStartEnable(bool enable)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                //MAUI.Image is currently busted on WInUI. In this way, this select event trigger here cannot be disabled. It must be removed.
                // https://github.com/dotnet/maui/issues/513
                if (enable)
                    InitializeStartImage();
                else
                    imageStart.GestureRecognizers.Clear();
            }
            else
                imageStart.IsEnabled = enable;
        }

        /// <summary>
        /// Same pattern as imageStartEnable, applied to the pause image.
        /// </summary>
        private void imagePauseEnable(bool enable)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                //MAUI.Image is currently busted on WInUI. In this way, this select event trigger here cannot be disabled. It must be removed.
                // https://github.com/dotnet/maui/issues/513
                if (enable)
                    InitializePauseImage();
                else
                    imagePause.GestureRecognizers.Clear();
            }
            else
                imagePause.IsEnabled = enable;
        }

        /// <summary>
        /// Same pattern as imageStartEnable, applied to the cancel image.
        /// </summary>
        private void imageCancelEnable(bool enable)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                //MAUI.Image is currently busted on WInUI. In this way, this select event trigger here cannot be disabled. It must be removed.
                // https://github.com/dotnet/maui/issues/513
                if (enable)
                    InitializeCancelImage();
                else
                    imageCancel.GestureRecognizers.Clear();
            }
            else
                imageCancel.IsEnabled = enable;
        }

        /// <summary>
        /// Same pattern as imageStartEnable, applied to the stop image.
        /// </summary>
        private void imageStopEnable(bool enable)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                //MAUI.Image is currently busted on WInUI. In this way, this select event trigger here cannot be disabled. It must be removed.
                // https://github.com/dotnet/maui/issues/513
                if (enable)
                    InitializeStopImage();
                else
                    imageStop.GestureRecognizers.Clear();
            }
            else
                imageStop.IsEnabled = enable;
        }

        /// <summary>
        /// Running layout: Pause, Cancel and Stop are all enabled, and every picker is locked so
        /// the running timer's project, activity and rate cannot change. The update-start-time
        /// buttons are left to the callers.
        /// </summary>
        private void SetButtonsToRunningState()
        {
            state.UpdateState(TimerState.Running);
            SetActivityPickerTitle();
            stateLabel.Text = L10n.Localize("Running");
            if (activityPicker.SelectedIndex == -1)
            {
                activityPicker.Title = "";
            }
            buttonGrid.Children.Clear();
            buttonGrid.Add(InitializePauseImage(), 0, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Pause"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);
            imageStartEnable(false);
            imageCancelEnable(true);
            imageStopEnable(true);
            imagePauseEnable(true);
            parentProjectPicker.IsEnabled = false;
            projectPicker.IsEnabled = false;
            activityPicker.IsEnabled = false;
            hourlyRatePicker.IsEnabled = false;
        }

        /// <summary>
        /// Paused layout reuses the start image with the caption Continue. ImageStart_Tapped sees
        /// the Paused state and continues instead of starting a new timer. The update-start-time
        /// buttons are enabled and the pickers stay locked.
        /// </summary>
        private void SetButtonsToPausedState()
        {
            state.UpdateState(TimerState.Paused);
            SetActivityPickerTitle();
            stateLabel.Text = L10n.Localize("Paused");
            buttonGrid.Children.Clear();
            buttonGrid.Add(InitializeStartImage(), 0, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Continue"), HorizontalTextAlignment = TextAlignment.Center }, 0, 1);
            buttonGrid.Add(InitializeCancelImage(), 1, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Cancel"), HorizontalTextAlignment = TextAlignment.Center }, 1, 1);
            buttonGrid.Add(InitializeStopImage(), 2, 0);
            buttonGrid.Add(new Label { Text = L10n.Localize("Stop"), HorizontalTextAlignment = TextAlignment.Center }, 2, 1);
            imageStartEnable(true);
            imageCancelEnable(true);
            imageStopEnable(true);
            imagePauseEnable(false);
            updateStartTimeButton.IsVisible = true;
            updateStartTimeButton.IsEnabled = true;
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                MainThread.BeginInvokeOnMainThread(() => iOSUpdateStartTimeButton.IsEnabled = true);
            }

            parentProjectPicker.IsEnabled = false;
            projectPicker.IsEnabled = false;
            activityPicker.IsEnabled = false;
            hourlyRatePicker.IsEnabled = false;
        }

        /// <summary>
        /// Used only when subprojects are off. Names are decoded, then appended without clearing,
        /// which relies on this being called once during setup.
        /// </summary>
        async Task FillProjectDropdownList()
        {
            projects = await new Services.ProjectService().GetProjects();
            foreach (var project in projects)
            {
                project.Name = System.Net.WebUtility.HtmlDecode(project.Name);
            }

            foreach (var project in projects)
            {
                projectPicker.Items.Add(project.Name);
            }
        }

        /// <summary>
        /// Fills the parent picker once during setup, decoding names in the cached list first so
        /// they match the displayed items.
        /// </summary>
        async Task FillParentProjectDropdownList()
        {
            parentProjects = await new Services.ProjectService().GetParentProjects();
            foreach (var project in parentProjects)
            {
                project.Name = System.Net.WebUtility.HtmlDecode(project.Name);
            }

            foreach (var parentProject in parentProjects)
            {
                parentProjectPicker.Items.Add(parentProject.Name);
            }
        }

        /// <summary>
        /// A null id leaves the previous list untouched. Clearing the items resets the selection,
        /// which would fire ProjectPicker_SelectedIndexChanged, so the flag is raised around Clear.
        /// </summary>
        async Task FillSubProjectsDropdownList(Guid? parentProjectId)
        {
            if (parentProjectId != null)
            {
                projects = await new Services.ProjectService().GetSubProjects((Guid)parentProjectId);
                foreach (var project in projects)
                {
                    project.Name = System.Net.WebUtility.HtmlDecode(project.Name);
                }

                _suppressProjectChanged = true;
                projectPicker.Items.Clear();
                _suppressProjectChanged = false;
                foreach (var project in projects)
                {
                    projectPicker.Items.Add(project.Name);
                }
            }
        }

        /// <summary>
        /// Rebuilds the activity list for a project and places None according to two organisation
        /// flags. Neither default nor required: None first, nothing selected. Default only: first
        /// activity selected, None appended last. Required only: no None, nothing selected. Both:
        /// first activity selected, no None.
        /// </summary>
        async Task FillActivityDropdownList(Guid projectId)
        {
            var org = await OrgCtx.GetAsync();
            activities = await new Services.ActivityService().GetActivities(projectId.ToString());
            foreach (var activity in activities)
            {
                activity.Name = System.Net.WebUtility.HtmlDecode(activity.Name);
            }

            activityPicker.Items.Clear();
            foreach (var activity in activities)
            {
                activityPicker.Items.Add(activity.Name);
            }
            string noneString = L10n.Localize("None");

            // if activity entry is not required and no activity is displayed as default. Insert the none item in the first position.
            if (!org.DisplayFirstActivityAsDefault && !org.ActivityEntryRequired)
            {
                activityPicker.Items.Insert(0, noneString);
            }
            else
            {
                if (org.DisplayFirstActivityAsDefault)
                {
                    if (activityPicker.Items != null && activityPicker.Items.Count > 0)
                    {
                        // Index 0 is selected before None is appended, so it still refers to the
                        // first activity rather than to None.
                        activityPicker.SelectedIndex = 0;
                    }
                }

                if (!org.ActivityEntryRequired)
                {
                    // if activity entry is not required and a default activity is displayed. Insert the none item in the last position.
                    activityPicker.Items.Add(noneString);
                }
            }
        }

        /// <summary>
        /// Checks the cooldown before the gate, so a pause tap shortly after start or continue
        /// returns without waiting. Otherwise it pauses while holding the gate, so start and stop
        /// taps are dropped meanwhile.
        /// </summary>
        private async void ImagePause_Tapped(object sender, EventArgs eventArgs)
        {
            if (InToggleCooldown())
                return;
            if (!await _startGate.WaitAsync(0))
                return;
            try
            {
                await PauseTimer();
            }
            finally
            {
                _startGate.Release();
            }
        }

        /// <summary>
        /// Stop uses only the gate, not the cooldown, so it can be tapped right after a start once
        /// the start handler releases the gate.
        /// </summary>
        private async void ImageStop_Tapped(object sender, EventArgs eventArgs)
        {
            if (!await _startGate.WaitAsync(0))
                return;
            try
            {
                await StopAndSaveTimer();
            }
            finally
            {
                _startGate.Release();
            }
        }

        /// <summary>
        /// Not gated. The timer is cancelled only after the user confirms in the dialog, and
        /// CancelTimer then navigates away.
        /// </summary>
        private async void ImageCancel_Tapped(object sender, EventArgs eventArgs)
        {
            if (await DisplayAlert(L10n.Localize("CancelTimer"), L10n.Localize("CancelTimerConfirm"), L10n.Localize("Yes"), L10n.Localize("No")))
                await CancelTimer();
        }

        /// <summary>
        /// Finished starts a new timer, Paused continues the existing one, and Running does
        /// nothing. The gate stays held through the two-second delay, so start, pause and stop taps
        /// in that window are dropped. The timestamp and the pause lockout are applied even when
        /// StartNewTimer returned early after a validation or service error.
        /// </summary>
        private async void ImageStart_Tapped(object sender, EventArgs eventArgs)
        {
            if (!await _startGate.WaitAsync(0))
                return;
            try
            {
                var st = state.GetState();
                if (st == TimerState.Finished)
                {
                    await StartNewTimer();
                    _lastStartOrContinueUtc = DateTime.UtcNow;
                    imagePauseEnable(false);
                    await Task.Delay(_toggleCooldown);
                    imagePauseEnable(true);
                }
                else if (st == TimerState.Paused)
                {
                    await ContinueTimer();
                    _lastStartOrContinueUtc = DateTime.UtcNow;
                    imagePauseEnable(false);
                    await Task.Delay(_toggleCooldown);
                    imagePauseEnable(true);
                }
            }
            finally
            {
                _startGate.Release();
            }
        }

        /// <summary>
        /// Blocks with an error when the span from the timer's creation to now overlaps an existing
        /// entry. Otherwise it optionally captures the location, builds a partial Timer (id, stop
        /// time, progress text, location) and opens TimerSavePage modally. Saving happens there,
        /// not here.
        /// </summary>
        private async Task StopAndSaveTimer()
        {
            ShowSpinner = true;
            if (await HasOverlapStartEndTimeEntries())
            {
                await DisplayAlert(L10n.Localize("Error"), L10n.Localize("ValidationOverlap"), L10n.Localize("Ok"));
                ShowSpinner = false;
            }
            else
            {
                // Location is captured only when the preference is "OnLocation", compared
                // case-insensitively. A failed capture (null) shows an alert but does not stop the
                // save page from opening.
                var trackingMode = Microsoft.Maui.Storage.Preferences.Default.Get("LocationTrackingMode", "");
                var locationEndTime = (MAUI.App.Model.UserLocation?)null;

                if (string.Equals(trackingMode, "OnLocation", StringComparison.OrdinalIgnoreCase))
                    {
                        locationEndTime = await CaptureLocationAsync();
                        if (locationEndTime == null)
                        {
                        // optional: show a gentle toast/alert; do NOT block saving
                            await DisplayAlert(
                                    L10n.Localize("PermissionRequired"),
                                    L10n.Localize("LocationPermission"),
                                    L10n.Localize("Ok")
                            );
                    }
                    }

                // C# does not allow await inside a lock body, so PushModalAsync and DisplayAlert
                // are started without awaiting. The finally clears the spinner as soon as the push
                // has been started.
                lock (timerServicesLock)
                {
                    try
                    {
                        var timerToSave = new Timer()
                        {
                            Id = currentTimerId,
                            StopDateTime = DateTime.UtcNow,
                            Progress = progressLabel.Text,
                            LocationEndTime = locationEndTime != null ? System.Text.Json.JsonSerializer.Serialize(locationEndTime) : null  // store location
                        };

                        // A missing TimeEntryMode preference is treated as "EnterHoursMinutes" and
                        // written back. Only "EnterBeginTimeEndTime" sets StoreStartEndTime on the
                        // timer.
                        string enterMode = null;
                        if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("TimeEntryMode"))
                            enterMode = Microsoft.Maui.Storage.Preferences.Default.Get("TimeEntryMode", "");
                        else
                        {
                            enterMode = "EnterHoursMinutes";
                            Microsoft.Maui.Storage.Preferences.Default.Set("TimeEntryMode", "EnterHoursMinutes");
                        }

                        if (enterMode == "EnterBeginTimeEndTime")
                            timerToSave.StoreStartEndTime = true;

                        string selectedActivity = null;
                        if (activityPicker.SelectedIndex >= 0)
                            selectedActivity = activityPicker.Items[activityPicker.SelectedIndex];

                        string selectedHourlyRate = null;
                        if (hourlyRatePicker.SelectedIndex >= 0)
                            selectedHourlyRate = hourlyRatePicker.Items[hourlyRatePicker.SelectedIndex];

                        // A project must be selected. With SelectedIndex -1 the indexer throws,
                        // the catch shows the message, and no save page opens.
                        string selectedProject = projectPicker.Items[projectPicker.SelectedIndex];

                        // The save page receives display names for project, activity and rate
                        // rather than ids, along with the partial timer.
                        this.Navigation.PushModalAsync(new LanvoLixNavigationPage(new TimerSavePage(timerToSave, selectedProject, selectedActivity, selectedHourlyRate)));
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    }
                    finally
                    {
                        ShowSpinner = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing or None is selected. Otherwise it returns the id of the first
        /// cached rate with the selected name.
        /// </summary>
        private Guid? GetSelectedHourlyRateId()
        {
            Guid? hourlyRateId = null;
            if (hourlyRatePicker.SelectedIndex != -1)
            {
                string hourlyRateName = hourlyRatePicker.Items[hourlyRatePicker.SelectedIndex];
                hourlyRateId = null;
                if (hourlyRateName != L10n.Localize("None"))
                    hourlyRateId = hourlyRates.Where(a => a.Name == hourlyRateName).FirstOrDefault().Id;
            }

            return hourlyRateId;
        }

        /// <summary>
        /// Navigates only when the first window's page is the AppShell. Otherwise it does nothing.
        /// </summary>
        async Task NavigateBackToAddHoursPage()
        {
            var appShell = Application.Current?.Windows?.FirstOrDefault()?.Page as AppShell;
            if (appShell != null)
            {
                await appShell.ShowMenuItem(MenuItemType.AddHours, false);
            }
        }

        /// <summary>
        /// The paused layout is applied even when the service call threw, after the error has been
        /// shown.
        /// </summary>
        async Task PauseTimer()
        {
            try
            {
                await new Services.TimerService().PauseTimer(currentTimerId);
            }
            catch (Exception ex)
            {
                await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
            }
            SetButtonsToPausedState();
        }

        /// <summary>
        /// Like PauseTimer, the running layout is applied and progress is reloaded from the server
        /// even after an error alert.
        /// </summary>
        async Task ContinueTimer()
        {
            try
            {
                await new Services.TimerService().ContinueTimer(currentTimerId);
            }
            catch (Exception ex)
            {
                await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
            }
            SetButtonsToRunningState();
            await StartUpdatingProgressLabel(false);
        }

        /// <summary>
        /// Exceptions from the service are not caught here. Navigation runs only after the cancel
        /// call has completed.
        /// </summary>
        async Task CancelTimer()
        {
            await new Services.TimerService().CancelTimer(currentTimerId);
            await NavigateBackToAddHoursPage();
        }

        /// <summary>
        /// Validates the selection, builds a Timer with a new Guid and one interval starting now
        /// with DateTime.MaxValue as its end, and sends it to the service. The page adopts the id
        /// and switches to running only after the service accepts it. The update-start-time button
        /// is shown before the call and hidden again on failure.
        /// </summary>
        async Task StartNewTimer()
        {
            ShowSpinner = true;
            Guid projectId = GetSelectedProjectId();
            Guid? activityId = GetSelectedActivityId();
            Guid? parentProjectId = GetSelectedParentProjectId();

            // An empty string means every check passed. Any text is shown as a single alert and
            // nothing is started.
            string errors = await Validate(parentProjectId, projectId, activityId);

            if (String.IsNullOrEmpty(errors))
            {
                updateStartTimeButton.IsVisible = true;
                updateStartTimeButton.IsEnabled = true;
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    MainThread.BeginInvokeOnMainThread(() => iOSUpdateStartTimeButton.IsEnabled = true);
                }

                var trackingMode = Microsoft.Maui.Storage.Preferences.Default.Get("LocationTrackingMode", "");
                var locationStartTime = (MAUI.App.Model.UserLocation?)null;

                if (string.Equals(trackingMode, "OnLocation", StringComparison.OrdinalIgnoreCase))
                {
                    locationStartTime = await CaptureLocationAsync();
                    if (locationStartTime == null)
                    {
                        await DisplayAlert(
                          L10n.Localize("PermissionRequired"),
                          L10n.Localize("LocationPermission"),
                          L10n.Localize("Ok")
                          );
                    }
                }

                Timer timer = new Timer()
                {
                    ActivityId = GetSelectedActivityId(),
                    ProjectId = projectId,
                    ParentProjectId = parentProjectId,
                    HourlyRateId = GetSelectedHourlyRateId(),
                    State = TimerState.Running,
                    Created = DateTime.UtcNow,
                    ApplicationUserId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", ""),

                    Id = Guid.NewGuid(),
                    TimerIntervals = new List<TimerInterval>(),
                    Sequence = sequence,
                    LocationStartTime = locationStartTime != null ? System.Text.Json.JsonSerializer.Serialize(locationStartTime) : null // store location
                };

                // The interval's start is taken from a separate UtcNow call, so it can differ
                // slightly from Created.
                timer.TimerIntervals.Add(new TimerInterval() { StartTime = DateTime.UtcNow, EndTime = DateTime.MaxValue, Id = Guid.NewGuid(), TimerId = timer.Id});

                try
                {
                    await new Services.TimerService().StartTimer(timer);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
                    updateStartTimeButton.IsVisible = false;
                    updateStartTimeButton.IsEnabled = false;
                    return;
                }
                finally
                {
                    ShowSpinner = false;
                }
                // Reached only on success, because the catch returns. The progress label then
                // restarts at zero rather than being read from the server.
                currentTimerId = timer.Id;
                SetButtonsToRunningState();
                await StartUpdatingProgressLabel(true);
            }
            else
            {
                await DisplayAlert(L10n.Localize("Timer"), errors, "OK");
                ShowSpinner = false;
            }
        }

        /// <summary>
        /// Collects localized messages for each failed check. Project chosen, required activity
        /// chosen, no timer already active on this page, no other timer on the same project and
        /// activity, and no overlap with today's entries. Only the first two messages end with a
        /// newline.
        /// </summary>
        private async Task<string> Validate(Guid? parentProjectId, Guid projectId, Guid? activityId)
        {
            StringBuilder errors = new StringBuilder();
            if (projectId == Guid.Empty)
            {
                errors.Append(L10n.Localize("ValidateSelectProject"));
                errors.Append(System.Environment.NewLine);
            }
            var org = await OrgCtx.GetAsync();

            if (org.ActivityEntryRequired && (activityId == null || activityId == Guid.Empty))
            {
                errors.Append(L10n.Localize("ValidateSelectActivity"));
                errors.Append(System.Environment.NewLine);
            }
            if (state.GetState() != TimerState.Finished)
            {
                errors.Append(L10n.Localize("TimerIsStartedAlready"));
            }
            if (await new Services.TimerService().HasSameProjectAndActivity(parentProjectId, projectId, activityId))
            {
                errors.Append(L10n.Localize("TimerAlreadyRunningForSameProjectActivity"));
            }
            if (await HasOverlapStartTimeEntries(org))
            {
                errors.Append(L10n.Localize("ValidationOverlap"));
            }

            return errors.ToString();
        }

        /// <summary>
        /// Only when the organisation forbids overlaps: true if the current UTC time falls inside
        /// [start, end) of any entry of today's UTC date. For example, an entry 09:00–10:00
        /// overlaps at 09:30 but not at 10:00. Entries lacking either time are skipped, and
        /// failures are reported to Sentry and count as no overlap.
        /// </summary>
        private async Task<bool> HasOverlapStartTimeEntries(Organisation org)
        {
            try
            {
                var hoursEntries = await new Services.HoursEntryService().GetHoursEntriesForPeriod(Microsoft.Maui.Storage.Preferences.Default.Get("UserId", ""), DateTime.UtcNow.Date, DateTime.UtcNow.Date);

                if (org.OverlappingTimeEntriesNotAllowed)
                {
                    if (hoursEntries != null && hoursEntries.Any())
                    {
                        foreach (HoursEntry hoursEntry in hoursEntries)
                        {
                            if (hoursEntry.StartTime.HasValue && hoursEntry.EndTime.HasValue)
                            {
                                if (DateTime.UtcNow >= hoursEntry.StartTime.Value && DateTime.UtcNow < hoursEntry.EndTime.Value)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                return false;
            }
        }

        /// <summary>
        /// Tests whether the span from the timer's Created time to now intersects any entry, using
        /// start &lt; entryEnd &amp;&amp; end &gt; entryStart. For example, a timer 08:00–09:30
        /// against an entry 09:00–10:00 overlaps. An entry starting exactly at 09:30 does not.
        /// GetTimer and OrgCtx run outside the try, so their exceptions propagate.
        /// </summary>
        private async Task<bool> HasOverlapStartEndTimeEntries()
        {
            var timer = await new Services.TimerService().GetTimer(sequence);
            var startTime = timer.Created;
            var endTime = DateTime.UtcNow;
            var org = await OrgCtx.GetAsync();
            try
            {
                // Entries are requested from the timer's creation date up to today, so a timer
                // spanning midnight is also checked against the previous day.
                var hoursEntries = await new Services.HoursEntryService().GetHoursEntriesForPeriod(Microsoft.Maui.Storage.Preferences.Default.Get("UserId", ""), startTime.Date, DateTime.UtcNow.Date);

                if (org.OverlappingTimeEntriesNotAllowed)
                {
                    if (hoursEntries != null && hoursEntries.Any())
                    {
                        foreach (HoursEntry hoursEntry in hoursEntries)
                        {
                            if (hoursEntry.StartTime.HasValue && hoursEntry.EndTime.HasValue)
                            {
                                if (startTime < hoursEntry.EndTime.Value && endTime > hoursEntry.StartTime.Value)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns Guid.Empty when nothing is selected or the displayed name is not in the cached
        /// projects list.
        /// </summary>
        private Guid GetSelectedProjectId()
        {
            if (projectPicker?.SelectedIndex == -1)
                return Guid.Empty;

            string? projectName = projectPicker?.Items[projectPicker.SelectedIndex];
            return projects?.Where(p => p.Name == projectName)?.FirstOrDefault()?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Declared nullable, but both paths return a value, with Guid.Empty when nothing is
        /// selected or no name matches. With subprojects off, the picker stays empty, so new timers
        /// get ParentProjectId = Guid.Empty.
        /// </summary>
        private Guid? GetSelectedParentProjectId()
        {
            if (parentProjectPicker?.SelectedIndex == -1)
                return Guid.Empty;

            string? parentProjectName = parentProjectPicker?.Items[parentProjectPicker.SelectedIndex];
            return parentProjects?.Where(p => p.Name == parentProjectName)?.FirstOrDefault()?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Returns null for no selection or the None entry. Otherwise it returns the id of the
        /// first cached activity with that name.
        /// </summary>
        private Guid? GetSelectedActivityId()
        {
            Guid? activityId = null;
            if (activityPicker.SelectedIndex != -1)
            {
                string activityName = activityPicker.Items[activityPicker.SelectedIndex];
                activityId = null;
                if (activityName != L10n.Localize("None"))
                    activityId = activities.Where(a => a.Name == activityName).FirstOrDefault().Id;
            }
            return activityId;
        }

        /// <summary>
        /// Only user-driven changes reload activities. Changes made by SetProjectPickerSelectedItem
        /// or the subproject refill are suppressed.
        /// </summary>
        private async void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressProjectChanged) return;
            Guid projectId = GetSelectedProjectId();
            await FillActivityDropdownList(projectId);
        }

        /// <summary>
        /// A user-chosen parent reloads the subproject list. Programmatic selection is suppressed
        /// because SetParentProjectPickerSelectedItem reloads it itself.
        /// </summary>
        private async void ParentProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressParentProjectChanged) return;
            Guid? parentProjectId = GetSelectedParentProjectId();
            await FillSubProjectsDropdownList(parentProjectId);
        }

        /// <summary>
        /// Only acts when the state is already Running. For an existing timer it parses the
        /// server's "hh:mm:ss" string, and hours may exceed 23. For example, "27:05:09" becomes 1
        /// day 3:05:09. An empty string keeps the previous counter. A new timer starts from zero.
        /// </summary>
        private async Task StartUpdatingProgressLabel(bool isNewTimer)
        {
            if (state.GetState() == TimerState.Running)
            {
                if (!isNewTimer)
                {
                    string progress = await new Services.TimerService().GetProgress(currentTimerId);
                    if (!String.IsNullOrEmpty(progress))
                    {
                        progressLabel.Text = progress;
                        string[] data = progress.Split(':');
                        TimerTimeElapsed = new TimeSpan(Convert.ToInt32(data[0]), Convert.ToInt32(data[1]), Convert.ToInt32(data[2]));
                    }
                }
                else // new timer
                {
                    progressLabel.Text = "00:00:00";
                    TimerTimeElapsed = TimeSpan.Zero;
                }
                StartProgressTimer();
            }
        }

        /// <summary>
        /// The timer is created once on the page's dispatcher, so Tick runs on the UI thread. The
        /// handler is attached only at creation and Start is called only when stopped, so repeated
        /// calls neither stack handlers nor restart the interval.
        /// </summary>
        private void StartProgressTimer()
        {
            if (_progressTimer == null)
            {
                // Create on the page's Dispatcher safely
                _progressTimer = this.Dispatcher.CreateTimer();         // MAUI page has a Dispatcher
                _progressTimer.Interval = TimeSpan.FromSeconds(1);
                _progressTimer.Tick += ProgressTimer_Tick;
            }

            if (!_progressTimer.IsRunning)
                _progressTimer.Start();
        }

        /// <summary>
        /// Advances the local counter by one second per tick instead of asking the server. It stops
        /// itself when the page is hidden or the state is no longer Running, and OnAppearing or
        /// StartUpdatingProgressLabel start it again.
        /// </summary>
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            // Double safety: stop if the page/state says no
            if (!_isPageVisible)
            {
                _progressTimer?.Stop();
                return;
            }

            if (state.GetState() == TimerState.Running)
            {
                TimerTimeElapsed = TimerTimeElapsed.Add(TimeSpan.FromSeconds(1));
                // Casting TotalHours keeps hours counting past a day. For example, 1 day 3:05:09
                // is shown as "27:05:09".
                progressLabel.Text =
                    $"{(int)TimerTimeElapsed.TotalHours:D2}:{TimerTimeElapsed.Minutes:D2}:{TimerTimeElapsed.Seconds:D2}";
            }
            else
            {
                _progressTimer?.Stop();
            }
        }

        /// <summary>
        /// Same one-second step and day-inclusive hour formatting as the tick handler. Returns true
        /// while Running and false otherwise, without changing the label in that case.
        /// </summary>
        private bool GetProgress()
        {
            if (state.GetState() == TimerState.Running)
            {
                TimerTimeElapsed = TimerTimeElapsed.Add(new TimeSpan(0, 0, 1));
                progressLabel.Text = String.Format("{0:D2}:{1:D2}:{2:D2}", TimerTimeElapsed.Hours + (TimerTimeElapsed.Days * 24), TimerTimeElapsed.Minutes, TimerTimeElapsed.Seconds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops ticking when the page is hidden. The counter is not reset, and on return the
        /// restore path reloads progress from the server for a running timer.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _isPageVisible = false;

            // Stop timer if still running
            _progressTimer?.Stop();
        }
    }
}
