/*
 * Builds and runs a form that creates or edits one time entry, either as a duration or as a start
 * and end time, against a project or subproject with optional activity, location, hourly rate,
 * break, time tracking code, comment and travel flag. Each time the page appears it checks the
 * login, fetches the organisation settings, builds every control and wires its events, then fills
 * the dropdowns from the services according to those settings. When an existing entry is passed
 * in, its values are copied into the controls while the _isInitializing flag holds back the
 * selection handlers, so those programmatic selections do not reload or clear the lists. Lookup
 * lists fetched from the services are kept in fields and used later to turn the selected display
 * text back into Ids, matched by name. Saving picks one of three paths by time mode, gathers every
 * validation error into one localized message, then posts a new entry or puts the modified one,
 * closes the modal and broadcasts a message.
 */
using Syncfusion.Maui.Inputs;
using System.Collections.ObjectModel;
using LanvoLix.Services;
using LanvoLix.Security;
using LanvoLix.UIComponents;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using Microsoft.Extensions.Http;
using System.Net;
using LanvoLixApp.Utilities;
using Microsoft.Maui.Storage;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Services.Messages;
using Microsoft.Maui.Controls.Shapes;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.MAUI.App.Model;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Activity = LanvoLix.Models.Activity2;
using Location = LanvoLix.MAUI.App.Model.Location;

namespace LanvoLix;

public class HourEntryPage : LanvoLixBasePage
{
    /// <summary>
    /// Project list that backs projectPicker. It holds either the flat project list or the
    /// subprojects of the current parent, and GetSelectedProjectId searches it by name.
    /// </summary>
    List<Project> projects;
    /// <summary>
    /// Parent projects, filled only when the organisation has subprojects enabled.
    /// GetSelectedParentProjectId and SetParentAndSubProjectPickerSelectedItems search it by name.
    /// </summary>
    List<Project> parentProjects;
    /// <summary>
    /// Activities for the current project, replaced on each project change. GetSelectedActivityId
    /// maps the selected name back to an Id through it.
    /// </summary>
    List<Activity> activities;
    /// <summary>
    /// Hourly rates fetched only when the organisation enables them. Names are HTML-decoded in
    /// place, so name lookups compare against decoded text.
    /// </summary>
    List<HourlyRate> hourlyRates;
    List<TimeTrackingCode> timeTrackingCodes;
    List<Location> locations;
    Label projectLabel;
    DatePicker datePicker;
    SfComboBox projectPicker;
    SfComboBox parentProjectPicker;
    SfComboBox activityPicker;
    SfComboBox hourlyRatePicker;
    SfComboBox breakTimePicker;
    SfComboBox timeTrackingCodePicker;
    SfComboBox locationPicker;
    TimeSelector timeSelector;
    Switch nextDaySwitch;
    Entry commentEntry;
    Switch travelSwitch;
    Button saveButton;
    Button cancelButton;
    Grid buttonGrid;
    /// <summary>
    /// Null for a new entry. It is set only by SetItemToModify and decides POST (null) versus PUT
    /// (set) in both SaveHourEntry overloads. It is also excluded from its own overlap check.
    /// </summary>
    HoursEntry ItemToModify;
    Label travelLabel;
    Label nextDayLabel;
    /// <summary>
    /// Entries already recorded for the date. Validate compares the new start and end times against
    /// it when overlapping entries are not allowed.
    /// </summary>
    List<HoursEntry> hourEntriesForDate = new List<HoursEntry>();

    /// <summary>
    /// Activity names as shown in activityPicker, with a localized "None" possibly inserted at the
    /// start or appended at the end.
    /// </summary>
    ObservableCollection<string> activityComboboxItems;
    ObservableCollection<Project> projectComboboxItems;
    ObservableCollection<Project> parentProjectComboboxItems;
    ObservableCollection<string> timeTrackingCodeComboboxItems;
    ObservableCollection<string> locationComboboxItems;
    /// <summary>
    /// Carries the preselected parent project and project and, when editing, the entry to edit. In
    /// project filter mode it is the only source of the project Ids.
    /// </summary>
    HoursEntryPageViewModel ViewModel;
    string userId;
    /// <summary>
    /// Passed unchanged in the PoppedMessage sent after a successful start/end save.
    /// </summary>
    private readonly bool _keepDatesOnReturn;
    /// <summary>
    /// True only inside SetItemToModify. Both picker selection handlers return at once while it is
    /// set, so programmatic selections do not trigger list reloads that would clear picker text.
    /// </summary>
    private bool _isInitializing;
    /// <summary>
    /// Starting value for the date picker, today unless the date-taking constructor supplies one.
    /// </summary>
    DateTime date = DateTime.Today;

    /// <summary>
    /// Opens the form for a new entry dated today, with the given parent project and project
    /// preselected in the view model.
    /// </summary>
    public HourEntryPage(
        string userId,
        List<HoursEntry> hourEntries,
        Project parentProject,
        Project project,
        bool keepDatesOnReturn = false)
    {
        this.userId = userId;
        hourEntriesForDate = hourEntries;
        ViewModel = new HoursEntryPageViewModel();
        ViewModel.SelectedParentProject = parentProject;
        ViewModel.SelectedProject = project;
        _keepDatesOnReturn = keepDatesOnReturn;
    }

    /// <summary>
    /// Opens the form for a new entry on the given date. Otherwise it is the same as the first
    /// constructor.
    /// </summary>
    public HourEntryPage(
        string userId,
        DateTime date,
        List<HoursEntry> hourEntries,
        Project parentProject,
        Project project,
        bool keepDatesOnReturn = false)
    {
        this.userId = userId;
        this.date = date;
        hourEntriesForDate = hourEntries;
        ViewModel = new HoursEntryPageViewModel();
        ViewModel.SelectedParentProject = parentProject;
        ViewModel.SelectedProject = project;
        _keepDatesOnReturn = keepDatesOnReturn;
    }

    /// <summary>
    /// Opens the form to edit hoursEntry. Its values reach the controls later, when
    /// InitializePageUI calls SetItemToModify.
    /// </summary>
    public HourEntryPage(
        HoursEntry hoursEntry,
        List<HoursEntry> hourEntries,
        Project parentProject,
        Project project,
        bool keepDatesOnReturn = false)
    {
        hourEntriesForDate = hourEntries;
        ViewModel = new HoursEntryPageViewModel();
        ViewModel.SelectedParentProject = parentProject;
        ViewModel.SelectedProject = project;
        ViewModel.SelectedItem = hoursEntry;
        _keepDatesOnReturn = keepDatesOnReturn;
    }

    /// <summary>
    /// Runs on every appearance, so all controls are rebuilt and all lists fetched again each time
    /// the page shows. As async void, its exceptions are not returned to a caller.
    /// </summary>
    protected override async void OnAppearing()
    {
      
        base.OnAppearing();

        // When the session is not logged in, the window root is swapped for a new AppShell unless
        // it already is one. The method then carries on building the page either way.
        if (!await this.LoginManager.IsLoggedInAsync())
        {
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            if (window?.Page == null || window.Page.GetType() != typeof(AppShell))
            {
                window!.Page = new AppShell();
            }
        }

       

        // The organisation settings are fetched once here and passed to both setup steps, so the
        // visibility and loading choices within one appearance all use the same values.
        var org = await this.OrgCtx.GetAsync();
        await this.SetupPageUI(org);

        // Must follow SetupPageUI, because filling the lists and selecting items needs the pickers
        // that method creates.
        await this.InitializePageUI(org);
    }

    private async Task SetupPageUI(Organisation org)
    {

        // The project picker holds Project objects and shows their Name through DisplayMemberPath.
        // The empty string list is only a placeholder until FillProjectDropdownList or
        // FillSubProjectsDropdownList assigns real items. The filter preference drives both
        // filtering and editability.
        projectPicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectProject") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextColor = Colors.Black,
            DropDownItemTextColor = Colors.Black,
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
            DisplayMemberPath = "Name",
          
        };

        // Each dropdown row shows the project name in 14pt on the left and its description in 10pt
        // on the right, in two equal-width columns.
        this.projectPicker.ItemTemplate = new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
           {
            new ColumnDefinition { Width = GridLength.Star },
            new ColumnDefinition { Width = GridLength.Star }
           },
                Padding = new Thickness(5)
            };

            Label nameLabel = new Label { TextColor = Colors.Black };
            nameLabel.VerticalOptions = LayoutOptions.Start;
            nameLabel.FontSize = 14;
            Label descriptionLabel = new Label { TextColor = Colors.Black };
            descriptionLabel.VerticalOptions = LayoutOptions.Start;
            nameLabel.SetBinding(Label.TextProperty, "Name");
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.FontSize = 10;
            // Add each Label to its respective column
            grid.Add(nameLabel, column: 0, row: 0);
            grid.Add(descriptionLabel, column: 1, row: 0);

            return new ViewCell { View = grid };
        });


        // Same configuration and row template as the project picker, but for the parent projects
        // used when subprojects are enabled.
        this.parentProjectPicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectProject") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextColor = Colors.Black,
            DropDownItemTextColor = Colors.Black,
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
            DisplayMemberPath = "Name"
        };

        this.parentProjectPicker.ItemTemplate = new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
           {
            new ColumnDefinition { Width = GridLength.Star },
            new ColumnDefinition { Width = GridLength.Star }
           },
                Padding = new Thickness(5)
            };

            Label nameLabel = new Label { TextColor = Colors.Black };
            nameLabel.VerticalOptions = LayoutOptions.Start;
            nameLabel.FontSize = 14;
            Label descriptionLabel = new Label { TextColor = Colors.Black };
            descriptionLabel.VerticalOptions = LayoutOptions.Start;
            nameLabel.SetBinding(Label.TextProperty, "Name");
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.FontSize = 10;
            // Add each Label to its respective column
            grid.Add(nameLabel, column: 0, row: 0);
            grid.Add(descriptionLabel, column: 1, row: 0);

            return new ViewCell { View = grid };
        });

        // Unlike the project pickers, this one holds plain name strings. The chosen activity is
        // therefore mapped back to its Id by name in GetSelectedActivityId.
        this.activityPicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectActivity") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextColor = Colors.Black,
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
            
            
        };

        // Format "D" shows the long date pattern of the current culture. The initial date comes
        // from the constructor, or today.
        this.datePicker = new DatePicker
        {
            Format = "D",
            TextColor = Colors.Black,
            Date = this.date,
        };
        
        // The organisation flag for hiding minutes entry is passed to the TimeSelector
        // constructor. In that mode the hours are later read and validated as a decimal value.
        if(org.HideEntryOfMinutes)
        {
            this.timeSelector = new TimeSelector(true);
        } 
        else
        {
            this.timeSelector = new TimeSelector(false);
        }
   
        // The next-day switch marks an end time that falls on the following calendar day. It is
        // hidden below unless the begin/end time mode preference is active.
        this.nextDaySwitch = new Switch
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["SwitchStyle"]
        };

        // Items are assigned in FillHourlyRateDropdownList. No text colour is set here, unlike
        // most of the other pickers.
        this.hourlyRatePicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectHourlyRate") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),

            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
        };

        // Items are the fixed 15-minute steps from FillBreakTimeDropdownList, and only when break
        // registration is shown in begin/end mode.
        this.breakTimePicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectBreak") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
        };

        this.commentEntry = new Entry
        {
            TextColor = Colors.Black,
            
        };
        
        // Filled with HTML-decoded codes by SetupTimeTrackingCodePicker unless the organisation
        // hides time tracking codes.
        this.timeTrackingCodePicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectTimeTrackingCode") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextColor = Colors.Black,
            DropDownItemTextColor = Colors.Black,
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
        };

        this.locationPicker = new SfComboBox
        {
            Placeholder = L10n.Localize("SelectLocation") ?? string.Empty,
            VerticalOptions = LayoutOptions.Center,
            ItemsSource = new List<string>(),
            IsFilteringEnabled = this.FilterEnabled(),
            IsEditable = this.FilterEnabled(),
            TextColor = Colors.Black,
            DropDownItemTextColor = Colors.Black,
            TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.StartsWith,
        };

        // Time tracking codes and locations are loaded during construction, before the project
        // lists. The locations use the preselected project's Id, and with no preselected project
        // the location list stays empty.
        await this.SetupTimeTrackingCodePicker(org);
        await this.SetupLocationPicker(ViewModel?.SelectedProject?.Id, org);

        travelSwitch = new Switch();
        if (Microsoft.Maui.Controls.Application.Current != null) {
            travelSwitch.Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["SwitchStyle"];
        }
        
        travelLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start,
            Text = L10n.Localize("TravelTime"),
            TextColor = Colors.Black
        };

        nextDayLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Text = L10n.Localize("NextDay"),
            TextColor = Colors.Black
        };

        // In project filter mode the label shows the preselected project's name in place of the
        // two project pickers. That mode expects ViewModel.SelectedProject to be set.
        this.projectLabel = new Label
        {
            TextColor = Colors.Black,
            HorizontalTextAlignment = TextAlignment.Start,
            Text = this.ProjectFilterEnabled()
            ? ViewModel.SelectedProject.Name : string.Empty,
            FontSize = 20
        };

        // The order of the children here is the top-to-bottom order of the form fields.
        StackLayout stackLayout = new StackLayout
        {
            Spacing = 3,
            Children =
           {
               this.projectLabel,

               new Label
               {
                   TextColor = Colors.Black,
                   HorizontalTextAlignment = TextAlignment.Start,
                   Text = L10n.Localize("SelectDate")
               },
               
               this.datePicker,
               
               this.parentProjectPicker,
               this.projectPicker,
               this.activityPicker,
               this.locationPicker,
               this.hourlyRatePicker,

               this.timeSelector,
               new StackLayout
               {
                   Orientation = StackOrientation.Horizontal,
                   Children = { nextDayLabel, nextDaySwitch }
               },
               this.breakTimePicker,

               new Label
               {
                   HorizontalTextAlignment = TextAlignment.Start,
                   Text = L10n.Localize("EnterComment"),
                   TextColor = Colors.Black
               },

               this.commentEntry,
               this.timeTrackingCodePicker,

               new StackLayout
               {
                   Orientation = StackOrientation.Horizontal,
                   Children = { travelLabel, travelSwitch }
               },
           }
        };

        // Project filter mode swaps the two pickers for the fixed label. InitializePageUI sets the
        // parent picker's visibility again from the subprojects setting.
        this.projectPicker.IsVisible = !this.ProjectFilterEnabled();
        this.parentProjectPicker.IsVisible = !this.ProjectFilterEnabled();
        this.projectLabel.IsVisible = this.ProjectFilterEnabled();

        this.saveButton = new Button
        {
            Text = L10n.Localize("SaveButton"),
            Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"]
        };

        this.cancelButton = new Button
        {
            Text = L10n.Localize("CancelButton"),
            Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"]
        };

        this.buttonGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
            },
            Padding = new Thickness(5),
            ColumnSpacing = 10
        };

        buttonGrid.Add(cancelButton, column: 0, row: 0);
        buttonGrid.Add(saveButton, column: 1, row: 0);

        // The project selection handler is attached only when the picker is in use. In filter mode
        // the activities for the fixed project are loaded directly by InitializePageUI.
        if (!this.ProjectFilterEnabled())
        {
            this.projectPicker.SelectionChanged += this.ProjectPicker_SelectedIndexChanged;
        }

        // Attached unconditionally. Each user change of parent reloads the subproject list unless
        // _isInitializing is set.
        this.parentProjectPicker.SelectionChanged += this.ParentProjectPicker_SelectedIndexChanged;

        // The next-day option has meaning only when start and end times are entered, so it is
        // hidden in the duration modes.
        if (!this.IsBeginTimeEndTimeEnabled())
        {
            nextDayLabel.IsVisible = false;
            nextDaySwitch.IsVisible = false;
        }

        // Save and cancel are wired once per build. Because OnAppearing rebuilds the buttons,
        // handlers from an earlier appearance stay on buttons that are no longer shown.
        saveButton.Clicked += SaveButton_Clicked;
        cancelButton.Clicked += CancelButton_Clicked;

        ScrollView scrollView = new ScrollView
        {
            Content = new StackLayout
            {
                Padding = 0,
                Children = {

                    new LanvoLixApp.UIComponents.PageTitleModal()
                    {
                        HorizontalOptions = LayoutOptions.Fill                        
                    },

                    new StackLayout
                    {
                        BackgroundColor = Colors.White,
                        Padding = new Thickness(10, 40, 10, 10),
                        VerticalOptions = LayoutOptions.Start,
                        Children =
                        {
                            stackLayout,
                            buttonGrid
                        }
                    }
                }
            }
        };

        // The page content is the scroll view wrapped by the base page's overlay loading
        // indicator.
        Content = this.GetOverlayLoadingIndicator(scrollView);

        // Travel time entry is hidden entirely when the organisation turns it off. The switch
        // value is still read on save and stays false unless toggled.
        if (org.HideEntryOfTravelTime)
        {
            travelLabel.IsVisible = false;
            travelSwitch.IsVisible = false;
        }

     
        // Theme colours are applied after the full control tree exists, so every child created
        // above receives them.
        ThemeHelper.ApplyThemeColors(this.Content);
    }

    /// <summary>
    /// Loads list data in a set order: hourly rates, break times and the project lists first,
    /// because SetItemToModify can select items only after their lists are filled.
    /// </summary>
    private async Task InitializePageUI(Organisation org)
    {
        // Setup hourly rates
        if (org.HourlyRatesEnabled)
        {
            // The rate list is fetched only when hourly rates are enabled. Otherwise hourlyRates
            // stays null and the picker is hidden.
            await this.FillHourlyRateDropdownList();
            if (this.hourlyRatePicker != null)
            {
                this.hourlyRatePicker.IsVisible = true;
            }
        }
        else if (this.hourlyRatePicker != null)
        {
            this.hourlyRatePicker.IsVisible = false;
        }

        this.SetupBreakTimePicker(org);

        // Setup project dropdowns
        if (org.SubprojectsEnabled)
        {
            // With subprojects, the parent list is loaded first, then the subprojects of the
            // selected parent. On first appearance no parent is selected yet, so
            // GetSelectedParentProjectId returns null and the subproject fill does nothing.
            await this.FillParentProjectDropdownList();
            if (this.parentProjectPicker != null)
            {
                this.parentProjectPicker.IsVisible = !this.ProjectFilterEnabled();
            }

            // Set the project placeholder to indicate subprojects
            var subprojectPlaceholder = L10n.Localize("SelectSubProject");
            if (this.projectPicker != null && subprojectPlaceholder != null)
            {
                this.projectPicker.Placeholder = subprojectPlaceholder;
            }

            // Passes the currently selected parent's Id. A null Id leaves the project picker's
            // items unchanged.
            await this.FillSubProjectsDropdownList(this.GetSelectedParentProjectId());
        }
        else
        {
            // Without subprojects a single flat project list is loaded and the parent picker stays
            // hidden.
            await this.FillProjectDropdownList();
            if (this.parentProjectPicker != null)
            {
                this.parentProjectPicker.IsVisible = false;
            }
        }

        // Setup selected item or project-specific data
        if (ViewModel?.SelectedItem != null)
        {
            await this.SetItemToModify(ViewModel.SelectedItem, org);
        }
        else if (this.ProjectFilterEnabled())
        {
            await this.FillActivityDropdownList(ViewModel.SelectedProject.Id, org);
        }
    }

    /// <summary>
    /// Shows the break picker only when the organisation registers breaks and the begin/end time
    /// mode preference is on. In that case it preselects the organisation's default break.
    /// </summary>
    private void SetupBreakTimePicker(Organisation org)
    {
        if (!org.HideBreakTimeRegistration && this.IsBeginTimeEndTimeEnabled())
        {
            this.FillBreakTimeDropdownList();
            this.breakTimePicker.IsVisible = true;
            
            // Set default break time
            var defaultBreakTime = string.IsNullOrEmpty(org.DefaultBreakTime)
                ? string.Empty
                : org.DefaultBreakTime + " " + L10n.Localize("Minutes") + " " + L10n.Localize("BreakTime");
            this.breakTimePicker.SelectedItem = defaultBreakTime;
        }
        else
        {
            this.breakTimePicker.IsVisible = false;
        }
    }

    /// <summary>
    /// Loads and shows the codes unless the organisation hides them. The picker is then simply
    /// hidden and its list stays unloaded.
    /// </summary>
    private async Task SetupTimeTrackingCodePicker(Organisation org)
    {
        if (!org.HideTimeTrackingCode)
        {
            await this.FillTimeTrackingCodeDropdownList();
            this.timeTrackingCodePicker.IsVisible = true;
        }
        else
        {
            this.timeTrackingCodePicker.IsVisible = false;
        }
    }

    /// <summary>
    /// Fetches all time tracking codes and HTML-decodes each Code in place. The combobox and the
    /// later Code lookups in GetSelectedTimeTrackingCodeId then use the same decoded text.
    /// </summary>
    private async Task FillTimeTrackingCodeDropdownList()
    {
        if (this.timeTrackingCodePicker != null)
        {
            this.timeTrackingCodePicker.ClearLogicalChildren();
        }

        var timeTrackingCodeService = new TimeTrackingCodeService();
        this.timeTrackingCodes = await timeTrackingCodeService.GetTimeTrackingCodes();

        foreach (var timeTrackingCode in this.timeTrackingCodes)
        {
            timeTrackingCode.Code = WebUtility.HtmlDecode(timeTrackingCode.Code);
        }

        this.timeTrackingCodeComboboxItems = new ObservableCollection<string>();
        foreach (var code in this.timeTrackingCodes)
        {
            // A null Code becomes an empty string, so every fetched code gets one entry and the
            // positions stay aligned with timeTrackingCodes.
            var item = code.Code ?? string.Empty;
            if (item is not null)
                this.timeTrackingCodeComboboxItems.Add(item);
        }

        if (this.timeTrackingCodeComboboxItems != null && this.timeTrackingCodePicker != null)
        {
            // The picker receives a List copy of the collection, not the ObservableCollection
            // itself.
            this.timeTrackingCodePicker.ItemsSource = this.timeTrackingCodeComboboxItems.ToList();
        }
    }

    /// <summary>
    /// Called during setup with the preselected project and again on each project change. The
    /// double negation shows and fills the picker exactly when HideLocationSelection is false.
    /// </summary>
    private async Task SetupLocationPicker(Guid? projectId, Organisation org)
    {
        if (!org.HideLocationSelection == true)
        {
            await this.FillLocationDropdownList(projectId);
            this.locationPicker.IsVisible = true;
        }
        else
        {
            this.locationPicker.IsVisible = false;
        }
    }

    /// <summary>
    /// Locations depend on the project. Without a project Id the list is empty, so no location can
    /// be chosen until a project is selected.
    /// </summary>
    private async Task FillLocationDropdownList(Guid? projectId)
    {
        if (this.locationPicker != null)
        {
            this.locationPicker.ClearLogicalChildren();
        }
        var locationService = new LocationService();
        this.locations = projectId.HasValue
           ? await locationService.GetLocations(projectId.Value)
           : new List<Location>();

        foreach (var location in this.locations)
        {
            // Names are decoded in place so that GetSelectedLocationId and
            // SetLocationPickerSelectedItem compare against the same text the picker shows.
            location.LocationName = WebUtility.HtmlDecode(location.LocationName);
        }

        this.locationComboboxItems = new ObservableCollection<string>();
        foreach (var location in this.locations)
        {
            var item = location.LocationName ?? string.Empty;
            if (item is not null)
                this.locationComboboxItems.Add(item);
        }

        if (this.locationComboboxItems != null && this.locationPicker != null)
        {
            this.locationPicker.ItemsSource = this.locationComboboxItems.ToList();
        }
    }

    /// <summary>
    /// Reads the time entry mode from app preferences. Only the exact value "EnterBeginTimeEndTime"
    /// returns true, and a missing key leaves the value null, which returns false.
    /// </summary>
    private bool IsBeginTimeEndTimeEnabled()
    {
        string timeEntryMode = null;
        if (Preferences.Default.ContainsKey(nameof(Keys.TimeEntryMode)))
        {
            timeEntryMode = Preferences.Default.Get(nameof(Keys.TimeEntryMode), string.Empty);
        }

        if (timeEntryMode == "EnterBeginTimeEndTime")
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Builds the fixed break choices from 15 to 120 minutes in 15-minute steps: 15, 30, 45, 60,
    /// 75, 90, 105 and 120, eight items. Each reads "N Minutes BreakTime" in localized words.
    /// </summary>
    private void FillBreakTimeDropdownList()
    {
        int startValue = 15;
        int endValue = 120;
        int step = 15;

        if(breakTimePicker is not null)
            this.breakTimePicker?.ClearLogicalChildren();

        List<string> stringItems = new List<string>();
        string minutesString = L10n.Localize("Minutes");

        for (int i = startValue; i <= endValue; i += step)
        {
            // The number must stay the first space-separated token, because GetSelectedBreakTime
            // recovers the minutes by splitting on the first space.
            stringItems.Add(i.ToString() + " " + minutesString + " " + L10n.Localize("BreakTime"));
        }

        breakTimePicker.ItemsSource = stringItems;
    }

    /// <summary>
    /// True only when the FilterMode preference exists and equals "FilterEnabled". It controls
    /// typing and filtering in every combobox.
    /// </summary>
    private bool FilterEnabled()
    {
        if (Preferences.Default.ContainsKey(nameof(Keys.FilterMode)) && Preferences.Default.Get(nameof(Keys.FilterMode), string.Empty) == "FilterEnabled")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same check as FilterEnabled on a separate preference key. True means the project is fixed by
    /// the caller and the project pickers are replaced by a label.
    /// </summary>
    private bool ProjectFilterEnabled()
    {
        if (Preferences.Default.ContainsKey(nameof(Keys.ProjectFilterMode)) && Preferences.Default.Get(nameof(Keys.ProjectFilterMode), string.Empty) == "FilterEnabled")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Flat project list for organisations without subprojects. Names are decoded in place, so the
    /// name matching in GetSelectedProjectId works on decoded text.
    /// </summary>
    private async Task FillProjectDropdownList()
    {
        if (this.projectPicker != null)
        {
            this.projectPicker.ClearLogicalChildren();
        }

        var projectrService = new ProjectService();
        this.projects = await projectrService.GetProjects();

        foreach (var project in this.projects)
        {
            project.Name = WebUtility.HtmlDecode(project.Name);
        }

        this.projectComboboxItems = new ObservableCollection<Project>(this.projects);
        
        if (this.projectComboboxItems != null && this.projectPicker != null)
        {
            this.projectPicker.ItemsSource = this.projectComboboxItems.ToList();
        }
    }
    /// <summary>
    /// Loads parent projects for the subproject mode and decodes their names. The picker is cleared
    /// and refilled only if it exists.
    /// </summary>
    private async Task FillParentProjectDropdownList()
    {
        var projectrService = new ProjectService();
        this.parentProjects = await projectrService.GetParentProjects();

        foreach (var project in this.parentProjects)
        {
            project.Name = WebUtility.HtmlDecode(project.Name);
        }

        this.parentProjectComboboxItems = new ObservableCollection<Project>(this.parentProjects);

        if(parentProjectPicker is not null)
        {
            this.parentProjectPicker.ClearLogicalChildren();
            this.parentProjectPicker.ItemsSource = this.parentProjectComboboxItems.ToList();
        }
    }

    /// <summary>
    /// Fetches hourly rates, decodes their names, and sets the picker items as the localized "None"
    /// followed by each rate name. When that "None" text is null the picker items are left
    /// unchanged.
    /// </summary>
    private async Task FillHourlyRateDropdownList()
    {
        var hourlyRateService = new HourlyRateService();
        this.hourlyRates = await hourlyRateService.GetHourlyRates();

        foreach (var hour in this.hourlyRates)
        {
            hour.Name = WebUtility.HtmlDecode(hour.Name);
        }

        this.hourlyRatePicker?.ClearLogicalChildren();
        var none = L10n.Localize("None");

        if (none is not null && this.hourlyRatePicker != null)
        {
            // "None" always comes first, and GetSelectedHourlyRateId maps it to a null rate Id.
            // For example, rates "Standard" and "Overtime" give [None, Standard, Overtime].
            this.hourlyRatePicker.ItemsSource = new List<string>() { none }.Concat(this.hourlyRates.Select(r => r.Name)).ToList();
        }
    }

    /// <summary>
    /// Copies an existing entry into the form. The order matters: date, then projects, then the
    /// project-dependent activities and locations, then the selections that need those lists. The
    /// finally block clears _isInitializing even when a step throws.
    /// </summary>
    private async Task SetItemToModify(HoursEntry hoursEntry, Organisation org)
    {
        this._isInitializing = true;
        try
        {
            this.ItemToModify = hoursEntry;

            // 1. Set the date first
            if (this.datePicker != null)
            {
                this.datePicker.Date = this.ItemToModify.Date;
            }

            // 2. Set project pickers (they drive available activities)
            if (org.SubprojectsEnabled)
            {
                // Selecting the parent also reloads its subprojects before the subproject is
                // matched, so this step is awaited.
                await this.SetParentAndSubProjectPickerSelectedItems();
            }
            else
            {
                this.SetProjectPickerSelectedItem();
            }

            // 3. Load activities and locations for the newly selected project
            var selectedProjectId = this.ProjectFilterEnabled()
                ? this.ViewModel.SelectedProject.Id
                : this.GetSelectedProjectId();

            // Guid.Empty means no project matched. Activities and locations are then not reloaded,
            // and the selections below run against whatever lists exist.
            if (selectedProjectId != Guid.Empty)
            {
                await this.FillActivityDropdownList(selectedProjectId, org);
                await this.SetupLocationPicker(selectedProjectId, org);
            }

            // 4. Set activity (needs activities to be loaded first)
            this.SetActivityPickerSelectedItem();

            // 5. Set other pickers
            this.SetHourlyRatePickerSelectedItem();
            this.SetBreakTimePickerSelectedItem();
            this.SetTimeTrackingCodePickerSelectedItem();
            this.SetLocationPickerSelectedItem();

            // Start and end times are shown when either the preference or the organisation flag
            // asks for them and the entry has both. Any other case falls back to hours and
            // minutes.
            if ((this.IsBeginTimeEndTimeEnabled() || org.StartEndTimeOnHomePageAndApp)
                && hoursEntry.StartTime.HasValue && hoursEntry.EndTime.HasValue)
            {
                this.timeSelector.SelectStartEndTime(
                    hoursEntry.StartTime.Value,
                    hoursEntry.EndTime.Value);
            }
            else
            {
                this.timeSelector.SelectHoursMinutes(
                    hoursEntry.Hours,
                    hoursEntry.Minutes);
            }

            // The next-day switch is derived from the stored times rather than stored itself. For
            // example, 22:00 on the 5th to 02:00 on the 6th have different dates, so the switch
            // turns on.
            var nextDay = false;
            if (hoursEntry.StartTime.HasValue && hoursEntry.EndTime.HasValue)
            {
                nextDay = hoursEntry.StartTime.Value.Date != hoursEntry.EndTime.Value.Date;
            }

            this.nextDaySwitch.IsToggled = nextDay;

          
            this.commentEntry.Text = this.ItemToModify.Comment;
            this.travelSwitch.IsToggled = this.ItemToModify.Travel;
        }
        finally
        {
            this._isInitializing = false;
        }
    }
    /// <summary>
    /// Matches by Id against the flat project list loaded by FillProjectDropdownList, and selects
    /// null when no project matches.
    /// </summary>
    private void SetProjectPickerSelectedItem()
    {
        var project = this.projects.FirstOrDefault(p => p.Id == this.ItemToModify.ProjectId);
        this.projectPicker.SelectedItem = project;
    }

    /// <summary>
    /// Matches the parent by name, reloads its subprojects, then matches the subproject by name in
    /// that fresh list. When no parent matches, no reload happens and the name is matched against
    /// whatever projects already holds.
    /// </summary>
    private async Task SetParentAndSubProjectPickerSelectedItems()
    {
        if (this.ItemToModify == null)
        {
            return;
        }

        Project parentProject = parentProjects?.FirstOrDefault(p => p.Name == this.ItemToModify.ParentProjectName);
        if (this.parentProjectPicker != null)
        {
            this.parentProjectPicker.SelectedItem = parentProject;
        }

        await this.FillSubProjectsDropdownList(parentProject?.Id);

        Project project = projects?.FirstOrDefault(p => p.Name == ItemToModify.ProjectName);
        if (this.projectPicker != null)
        {
            this.projectPicker.SelectedItem = project;
        }
    }

    /// <summary>
    /// Selected by the stored activity name, which must match a name in the activity list just
    /// loaded. Entries without an ActivityId keep the picker's current state.
    /// </summary>
    private void SetActivityPickerSelectedItem()
    {
        if (!this.ItemToModify.ActivityId.HasValue)
        {
            return;
        }
        
        this.activityPicker.SelectedItem = this.ItemToModify.ActivityName;
    }

    /// <summary>
    /// Selects by the stored rate name. A name missing from the list gives no matching item.
    /// </summary>
    private void SetHourlyRatePickerSelectedItem()
    {
        if (this.ItemToModify == null || this.hourlyRatePicker.ItemsSource == null)
        {
            return;
        }

        this.hourlyRatePicker.SelectedItem = this.ItemToModify.HourlyRateName;
    }
    /// <summary>
    /// Rebuilds the item text in the FillBreakTimeDropdownList format. A null break becomes "0
    /// Minutes BreakTime", and that has no item among the 15 to 120 choices.
    /// </summary>
    private void SetBreakTimePickerSelectedItem()
    {
        if (this.ItemToModify == null || this.breakTimePicker.ItemsSource == null)
        {
            return;
        }

        var min = L10n.Localize("Minutes");
        var item = (this.ItemToModify.BreakTime.HasValue ? this.ItemToModify.BreakTime : 0) +  " " + min + " " + L10n.Localize("BreakTime");
        breakTimePicker.SelectedItem = item;
    }

    /// <summary>
    /// Selects by the code text stored on the entry, which is compared with the decoded codes in
    /// the list.
    /// </summary>
    private void SetTimeTrackingCodePickerSelectedItem()
    {
        if (this.ItemToModify == null || this.timeTrackingCodePicker.ItemsSource == null)
        {
            return;
        }

        this.timeTrackingCodePicker.SelectedItem = this.ItemToModify.TimeTrackingCode;
    }

    /// <summary>
    /// Selects by the stored location name among the names loaded for the entry's project in
    /// SetItemToModify.
    /// </summary>
    private void SetLocationPickerSelectedItem()
    {
        if (this.ItemToModify == null || this.locationPicker.ItemsSource == null)
        {
            return;
        }

        this.locationPicker.SelectedItem = this.ItemToModify.LocationName;
    }

    /// <summary>
    /// Handles user changes of the parent project by reloading its subprojects. This clears the
    /// subproject text and replaces the projects list.
    /// </summary>
    private async void ParentProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this._isInitializing) return;

        Guid? projectparentId = this.GetSelectedParentProjectId();
        await this.FillSubProjectsDropdownList(projectparentId);
    }

    /// <summary>
    /// Does nothing without a parent Id. Otherwise it replaces projects with the parent's
    /// subprojects, so later lookups in GetSelectedProjectId search only within the current parent.
    /// </summary>
    private async Task FillSubProjectsDropdownList(Guid? parentProjectId)
    {
        if (parentProjectId.HasValue)
        {
            if(projectPicker is not null)
                projectPicker.ClearLogicalChildren();

            if (projectPicker is not null)
                this.projectPicker.Text = string.Empty;

            var projectService = new ProjectService();
            projects = await projectService.GetSubProjects(parentProjectId.Value);

            foreach (var project in this.projects)
            {
                project.Name = WebUtility.HtmlDecode(project.Name);
            }

            this.projectComboboxItems = new ObservableCollection<Project>(projects);

            if(projectPicker is not null)
                projectPicker.ItemsSource = this.projectComboboxItems.ToList();
          
        }
    }
    /// <summary>
    /// Closes the page only when something is on the modal stack. Otherwise the click has no
    /// effect.
    /// </summary>
    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        if (Shell.Current.Navigation.ModalStack.Any())
        {
            await this.Navigation.PopModalAsync();
        }
    }

    /// <summary>
    /// Resolves the project, parent and activity Ids, then chooses the save path. Start/end mode on
    /// the time selector wins, then decimal-hours mode, then hours plus minutes.
    /// </summary>
    private async void SaveButton_Clicked(object sender, EventArgs e)
    {
        // In project filter mode the Ids come from the view model passed in by the caller.
        // Otherwise they come from the pickers.
        Guid projectId = this.ProjectFilterEnabled()
    ? this.ViewModel.SelectedProject.Id
    : this.GetSelectedProjectId();

        var parentProjectId = this.ProjectFilterEnabled()
            ? this.ViewModel.SelectedParentProject?.Id
            : this.GetSelectedParentProjectId();

        var activityId = this.GetSelectedActivityId();

        var org = await this.OrgCtx.GetAsync();

        if (timeSelector.BeginTimeEndTimeMode)
        {
            await this.SaveTimeStartTimeEndTime(projectId, parentProjectId, activityId, org);
        }
        else if (org.HideEntryOfMinutes)
        {
            await SaveTimeHours(projectId, parentProjectId, activityId, org);
        }
        else
        {
            await this.SaveTimeHoursMinutes(projectId, parentProjectId, activityId, org);
        }

    }

    /// <summary>
    /// Decimal-hours path. Minutes are fixed to "0", and the decimal hours are split into hours and
    /// minutes inside SaveHourEntry.
    /// </summary>
    private async Task SaveTimeHours(Guid projectId, Guid? parentProjectId, Guid? activityId, Organisation org)
    {
        var hoursText = timeSelector?.GetSelectedHours() ?? string.Empty;

        var validationError = await this.Validate(hoursText, "0", projectId, parentProjectId, activityId, org);
        if (string.IsNullOrEmpty(validationError))
        {
            this.SaveHourEntry(hoursText, "0", projectId, org);
        }
        else
        {
            await this.DisplayAlert(L10n.Localize("Error"), validationError, "OK");
        }
    }

    /// <summary>
    /// Validation accepts one empty field as long as the other has a value. The empty one is sent
    /// as "0", so entering only 30 minutes saves 0 hours 30 minutes.
    /// </summary>
    private async Task SaveTimeHoursMinutes(Guid projectId, Guid? parentProjectId, Guid? activityId, Organisation org)
    {
        var hoursText = timeSelector?.GetSelectedHours() ?? string.Empty;
        var minutesText = timeSelector?.GetSelectedMinutes() ?? string.Empty;

        var validationError = await this.Validate(hoursText, minutesText, projectId, parentProjectId, activityId, org);
        if (string.IsNullOrEmpty(validationError))
        {
            this.SaveHourEntry(string.IsNullOrEmpty(hoursText) ? "0" : hoursText, string.IsNullOrEmpty(minutesText) ? "0" : minutesText, projectId, org);
        }
        else
        {
            await this.DisplayAlert(L10n.Localize("Error"), validationError, "OK");
        }
    }

    /// <summary>
    /// Reads the selector's times, using zero when the selector is null, then validates and saves
    /// them as times of day on the picked date.
    /// </summary>
    private async Task SaveTimeStartTimeEndTime(Guid projectId, Guid? parentProjectId, Guid? activityId, Organisation org)
    {
        var startTime = timeSelector?.GetSelectedStartTime() ?? TimeSpan.Zero;
        var endTime = timeSelector?.GetSelectedEndTime() ?? TimeSpan.Zero;

        var validationError = await this.Validate(startTime, endTime, projectId, parentProjectId, activityId, org);
        if (string.IsNullOrEmpty(validationError))
        {
            this.SaveHourEntry(startTime, endTime, projectId, org);
        }
        else
        {
            await this.DisplayAlert(L10n.Localize("Error"), validationError, "OK");
        }
    }

    /// <summary>
    /// Shared save for both duration modes. The spinner flag stays on for the whole call and is
    /// reset in finally. A false result from the service leaves the page open without an alert.
    /// </summary>
    private async Task<bool> SaveHourEntry(string hoursText, string minutesText, Guid projectId, Organisation org)
    {
        try
        {
            ShowSpinner = true;

            if (org.HideEntryOfMinutes)
            {
                // In decimal-hours mode the text is converted by TimeCalculation.CalculateTime,
                // and its Hours and Minutes replace both texts before the entry is built.
                var timeAmount = LanvoLixApp.Utilities.TimeCalculation.CalculateTime(decimal.Parse(hoursText));
                hoursText = timeAmount.Hours.ToString();
                minutesText = timeAmount.Minutes.ToString();
            }

            var hoursEntryService = new HoursEntryService();
            bool hoursSaved;
            // ItemToModify decides the request. Null creates a new entry with a new Id, and a set
            // value is updated in place and sent with PUT.
            if (this.ItemToModify == null)
            {
                var hourEntry = await CreateNewHourEntry(hoursText, minutesText, projectId);
                hoursSaved = await hoursEntryService.PostHoursEntry(hourEntry);
            }
            else
            {
                this.UpdateModifiedHourEntry(hoursText, minutesText, projectId, org);
                hoursSaved = await hoursEntryService.PutHoursEntry(this.ItemToModify);
            }
            if (hoursSaved)
            {
                // Only close the page if it's actually a modal, otherwise we'll get errors
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await this.Navigation.PopModalAsync();
                }

                // Listeners receive the entry's date through SelectedDate, read from the date
                // picker.
                WeakReferenceMessenger.Default.Send(new HourEntrySavedMessage("hourEntrySaved")
                {
                    SelectedDate = SelectedDate
                });
            }

            return hoursSaved;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the integer conversions, is shown to the user as
            // an alert, and false is returned.
            await this.DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
            return false;
        }
        finally
        {
            ShowSpinner = false;
        }
    }

    /// <summary>
    /// Start/end save. It differs from the duration save in the message it sends after success and
    /// in its error handling: exceptions are reported to Sentry and shown through the Shell.
    /// </summary>
    private async Task<bool> SaveHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId, Organisation org)
    {
        try
        {
            ShowSpinner = true;

            var hoursEntryService = new HoursEntryService();
            bool hoursSaved;
            if (this.ItemToModify == null)
            {
                var hourEntry = await this.CreateNewHourEntry(startTime, endTime, projectId);
                hoursSaved = await hoursEntryService.PostHoursEntry(hourEntry);
            }
            else
            {
                this.UpdateModifiedHourEntry(startTime, endTime, projectId, org);
                hoursSaved = await hoursEntryService.PutHoursEntry(this.ItemToModify);
            }

            if (hoursSaved)
            {
                // Only close the page if it's actually a modal, otherwise we'll get errors
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await this.Navigation.PopModalAsync();
                }

                // Announces that the page closed, carrying the keep-dates flag given to the
                // constructor.
                WeakReferenceMessenger.Default.Send(new PoppedMessage(_keepDatesOnReturn));
            }

            return hoursSaved;
        }
        catch (Exception ex)
        {
            Sentry.SentrySdk.CaptureException(ex);
            await Shell.Current.DisplayAlert(L10n.Localize("AnErrorHasOccurred"), ex.Message, L10n.Localize("Ok"));
            return false;
        }
        finally
        {
            ShowSpinner = false;
        }
    }

    /// <summary>
    /// Reads the stored account and returns its hourly-rates flag. .Result waits synchronously for
    /// the secure storage read.
    /// </summary>
    private bool HourlyRatesEnabled()
    {
        var account = SecureStorageAccountStore.GetAccountAsync().Result;

        return account.HourlyRatesEnabled;
    }

    /// <summary>
    /// Duration update. StartTime and EndTime are set to null so the entry holds only hours and
    /// minutes. Optional fields are overwritten only when the organisation shows them, and
    /// otherwise keep their earlier values.
    /// </summary>
    private void UpdateModifiedHourEntry(string hoursText, string minutesText, Guid projectId, Organisation org)
    {
        // Convert.ToInt32 throws on non-integer text. The exception reaches the catch in
        // SaveHourEntry.
        this.ItemToModify.Hours = Convert.ToInt32(hoursText);
        this.ItemToModify.Minutes = Convert.ToInt32(minutesText);
        // The time of day is dropped, keeping only the picked calendar date at midnight.
        this.ItemToModify.Date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
        this.ItemToModify.StartTime = null;
        this.ItemToModify.EndTime = null;
        this.ItemToModify.ProjectId = projectId;
        this.ItemToModify.ParentProjectId = this.ProjectFilterEnabled()
            ?
            this.ViewModel.SelectedParentProject != null
            ? this.ViewModel.SelectedParentProject.Id : null
            : this.GetSelectedParentProjectId();

        this.ItemToModify.ActivityId = this.GetSelectedActivityId();

        if (org.HourlyRatesEnabled == true)
        {
            this.ItemToModify.HourlyRateId = this.GetSelectedHourlyRateId();
        }
        if (org.HideBreakTimeRegistration == false)
        {
            this.ItemToModify.BreakTime = this.GetSelectedBreakTime();
        }

        if (!org.HideTimeTrackingCode)
        {
            this.ItemToModify.TimeTrackingCodeId = this.GetSelectedTimeTrackingCodeId();
            // The Id is replaced while the display text is blanked, so the saved entry names its
            // code only by Id.
            this.ItemToModify.TimeTrackingCode = string.Empty;
        }

        if (!org.HideLocationSelection)
        {
            this.ItemToModify.LocationId = this.GetSelectedLocationId();
            // Same as for the time tracking code: the location is kept by Id with its name
            // emptied.
            this.ItemToModify.LocationName = string.Empty;
        }

        this.ItemToModify.Travel = this.travelSwitch.IsToggled;
        this.ItemToModify.Comment = this.commentEntry.Text;
        // EntryCreated is set to the current local time on every edit as well as on creation.
        this.ItemToModify.EntryCreated = DateTime.Now;
        this.ItemToModify.TimeZone = TimeZoneInfo.Local.Id;
        // The offset in effect now, daylight saving included, stored as ticks.
        this.ItemToModify.UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks;
    }

    /// <summary>
    /// Builds a new duration entry with a fresh Id and the page's user Id. Unlike the update path,
    /// every optional field is set from its picker whatever the organisation flags.
    /// </summary>
    private async Task<HoursEntry> CreateNewHourEntry(string hoursText, string minutesText, Guid projectId)
    {
        // The location is captured once and serialized into both the start and end location
        // fields. It stays null when tracking is off or capture fails.
        var userloc = await this.GetUserLocation();
        return new HoursEntry
        {
            Hours = Convert.ToInt32(hoursText),
            Minutes = Convert.ToInt32(minutesText),
            Date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0),
            ProjectId = projectId,
            ParentProjectId = this.ProjectFilterEnabled()
           ?
           this.ViewModel.SelectedParentProject != null
           ? this.ViewModel.SelectedParentProject.Id : null
           : this.GetSelectedParentProjectId(),
            ActivityId = this.GetSelectedActivityId(),
            HourlyRateId = this.GetSelectedHourlyRateId(),
            BreakTime = this.GetSelectedBreakTime(),
            Travel = this.travelSwitch.IsToggled,
            Comment = this.commentEntry.Text,
            EntryCreated = DateTime.Now,
            ApplicationUserId = userId,
            Id = Guid.NewGuid(),
            TimeZone = TimeZoneInfo.Local.Id,
            UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks,
            TimeTrackingCodeId = this.GetSelectedTimeTrackingCodeId(),
            LocationId = this.GetSelectedLocationId(),
            LocationStartTime = userloc == null ? null : JsonSerializer.Serialize(userloc),
            LocationEndTime = userloc == null ? null : JsonSerializer.Serialize(userloc)
        };
    }

    /// <summary>
    /// Start/end update. Times are attached to the picked date and Hours and Minutes are nulled.
    /// For example, on the 10th with 22:00 to 02:00 and next day on, StartTime is the 10th 22:00
    /// and EndTime the 11th 02:00.
    /// </summary>
    private void UpdateModifiedHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId, Organisation org)
    {
        var nextDay = this.nextDaySwitch.IsToggled;
        this.ItemToModify.Date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
        this.ItemToModify.StartTime = this.ItemToModify.Date.Add(startTime);
        this.ItemToModify.EndTime = nextDay ? this.ItemToModify.Date.Add(endTime).AddDays(1) : this.ItemToModify.Date.Add(endTime);
        this.ItemToModify.Hours = null;
        this.ItemToModify.Minutes = null;
        this.ItemToModify.ProjectId = projectId;
        this.ItemToModify.ParentProjectId = this.ProjectFilterEnabled()
            ?
            this.ViewModel.SelectedParentProject != null
            ? this.ViewModel.SelectedParentProject.Id : null
            : this.GetSelectedParentProjectId();
        this.ItemToModify.ActivityId = this.GetSelectedActivityId();
        if (org.HourlyRatesEnabled == true)
        {
            this.ItemToModify.HourlyRateId = this.GetSelectedHourlyRateId();
        }
        
        if (org.HideBreakTimeRegistration == false)
        {
            this.ItemToModify.BreakTime = this.GetSelectedBreakTime();
        }

        if (!org.HideTimeTrackingCode)
        {
            this.ItemToModify.TimeTrackingCodeId = this.GetSelectedTimeTrackingCodeId();
            this.ItemToModify.TimeTrackingCode = string.Empty;
        }

        if (!org.HideLocationSelection)
        {
            this.ItemToModify.LocationId = this.GetSelectedLocationId();
            this.ItemToModify.LocationName = string.Empty;
        }

        this.ItemToModify.Travel = this.travelSwitch.IsToggled;
        this.ItemToModify.Comment = this.commentEntry.Text;
        this.ItemToModify.EntryCreated = DateTime.Now;
        this.ItemToModify.TimeZone = TimeZoneInfo.Local.Id;
        this.ItemToModify.UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks;
    }

    /// <summary>
    /// Builds a new start/end entry. The end moves to the following day when the next-day switch is
    /// on, as in the update path.
    /// </summary>
    private async Task<HoursEntry> CreateNewHourEntry(TimeSpan startTime, TimeSpan endTime, Guid projectId)
    {
        var date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
        var nextDay = this.nextDaySwitch.IsToggled;
        var userloc = await this.GetUserLocation();
        return new HoursEntry
        {
            Date = date,
            StartTime = date.Add(startTime),
            EndTime = nextDay ? date.Add(endTime).AddDays(1) : date.Add(endTime),
            ProjectId = projectId,
            ParentProjectId = this.ProjectFilterEnabled()
            ?
            this.ViewModel.SelectedParentProject != null
            ? this.ViewModel.SelectedParentProject.Id : null
            : this.GetSelectedParentProjectId(),
            ActivityId = this.GetSelectedActivityId(),
            HourlyRateId = this.GetSelectedHourlyRateId(),
            BreakTime = this.GetSelectedBreakTime(),
            Travel = this.travelSwitch.IsToggled,
            Comment = this.commentEntry.Text,
            EntryCreated = DateTime.Now,
            ApplicationUserId = userId,
            TimeZone = TimeZoneInfo.Local.Id,
            UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks,
            TimeTrackingCodeId = this.GetSelectedTimeTrackingCodeId(),
            LocationId = this.GetSelectedLocationId(),
            Id = Guid.NewGuid(),
            LocationStartTime = userloc == null ? null : JsonSerializer.Serialize(userloc),
            LocationEndTime = userloc == null ? null : JsonSerializer.Serialize(userloc)
        };
    }

    /// <summary>
    /// Captures the device location only when the LocationTrackingMode preference equals the name
    /// of Keys.OnLocation, compared without regard to case. Otherwise it returns null without
    /// prompting.
    /// </summary>
    private async Task<UserLocation> GetUserLocation()
    {
        string trackingMode = Preferences.Default.Get(nameof(Keys.LocationTrackingMode), "");
        if (!string.Equals(trackingMode, nameof(Keys.OnLocation), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var userloc = await this.CaptureLocationAsync();
        // A failed capture shows a permission alert and returns null, so the entry is still saved,
        // without location data.
        if(userloc == null)
        {
            await this.DisplayAlert(L10n.Localize("PermissionRequired"),
                L10n.Localize("LocationPermission"),
                L10n.Localize("Ok"));

            return null;
        }

        return userloc;
    }

    /// <summary>
    /// Collects every problem for a start/end entry as localized lines and returns them joined. An
    /// empty string means the entry is valid, and the caller saves only then.
    /// </summary>
    private async Task<string> Validate(TimeSpan startTime, TimeSpan endTime, Guid projectId, Guid? parentProjectId, Guid? activityId, Organisation org)
    {
        var errors = new System.Text.StringBuilder();
        var endTimeIsNextDay = this.nextDaySwitch.IsToggled;

        // Without the next-day switch the end must be strictly later than the start. Equal times,
        // such as 09:00 to 09:00, fail.
        if (!endTimeIsNextDay && endTime <= startTime)
        {
            errors.Append($"{L10n.Localize(nameof(L10nExclude.ValidateStartEndTime))}{Environment.NewLine}");
        }

        // Validate break time
        this.ValidateBreakTime(startTime, endTime, endTimeIsNextDay, errors);

        // Validate for overlapping time entries
        if (org.OverlappingTimeEntriesNotAllowed == true && this.hourEntriesForDate != null && this.hourEntriesForDate.Any())
        {
            // Entries without both times, and the entry being edited, are skipped. After the first
            // overlap is found no more entries are checked, so the message appears at most once.
            foreach (var existingEntry in this.hourEntriesForDate)
            {
                if (!existingEntry.StartTime.HasValue || !existingEntry.EndTime.HasValue)
                {
                    continue;
                }

                if (this.ItemToModify != null && existingEntry.Id == this.ItemToModify.Id)
                {
                    continue;
                }

                var date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
                var newStartTime = date.Add(startTime);
                var newEndTime = endTimeIsNextDay ? date.Add(endTime).AddDays(1) : date.Add(endTime);

                // Check if the new entry overlaps with existing entry
                if (newStartTime < existingEntry.EndTime.Value && newEndTime > existingEntry.StartTime.Value)
                {
                    errors.Append($"{L10n.Localize(nameof(L10nExclude.ValidateStartEndTimeCannotOverlap))}{Environment.NewLine}");
                    break;
                }
            }
        }

        if (org.DisallowFutureTimeEntries)
        {
            var date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
            var currentStartTime = date.Add(startTime);
            var currentEndTime = date.Add(endTime);
            // todayEnd is the last tick of today, so any time on a later date counts as future.
            // The end time here is attached to the picked date without the next-day shift.
            var todayEnd = DateTime.Today.AddDays(1).AddTicks(-1);
            if (currentStartTime > todayEnd || currentEndTime > todayEnd)
            {
                errors.Append($"{L10n.Localize("ValidationFuture")}{Environment.NewLine}");
            }
        }

        this.ValidateProjectActivityAndComments(projectId, parentProjectId, activityId, errors, org);

        // Validate comment
        if (org.RequireComment && string.IsNullOrEmpty(this.commentEntry.Text))
        {
            errors.Append($"{L10n.Localize("ValidateRequireComment")}{Environment.NewLine}");
        }

        // The code is required only when shown and when IsTimeTrackingCodeRequired reports it for
        // this parent and project. An empty selection then adds the message.
        if (!org.HideTimeTrackingCode && await IsTimeTrackingCodeRequired(parentProjectId, projectId))
        {
            var timeTrackingCode = this.timeTrackingCodePicker?.SelectedItem as string;
            if (string.IsNullOrEmpty(timeTrackingCode))
            {
                errors.Append($"{L10n.Localize("MustSelectTimeTrackingCode")}{Environment.NewLine}");
            }
        }

        // Whenever the location picker is shown a location is mandatory, even when the project's
        // location list is empty.
        if (!org.HideLocationSelection == true)
        {
            var location = this.locationPicker?.SelectedItem as string;
            if (string.IsNullOrEmpty(location))
            {
                errors.Append($"{L10n.Localize("MustSelectLocation")}{Environment.NewLine}");
            }
        }


        // This per-project activity requirement is checked on top of the organisation-wide
        // ActivityEntryRequired in ValidateProjectActivityAndComments, so both messages can appear
        // together.
        if (await IsProjectActivityRequired(parentProjectId, projectId))
        {
            if (!(activityId.HasValue && activityId != Guid.Empty))
            {
                errors.Append($"{L10n.Localize("MustSelectActivity")}{Environment.NewLine}");
            }
        }

        return errors.ToString();
    }

    /// <summary>
    /// Checked only for same-day entries. A positive break longer than the span fails. For example,
    /// 09:00 to 09:30 spans 30 minutes, so a 45-minute break fails and a 30-minute break passes.
    /// </summary>
    private void ValidateBreakTime(TimeSpan startTime, TimeSpan endTime, bool endTimeIsNextDay, System.Text.StringBuilder errors)
    {
        var selectedBreakTime = this.GetSelectedBreakTime();
        if (!endTimeIsNextDay)
        {
            if (selectedBreakTime.HasValue && selectedBreakTime > 0)
            {
                if (selectedBreakTime > (int)((endTime - startTime).TotalMinutes))
                {
                    errors.Append($"{L10n.Localize("ValidateBreakTime")}{Environment.NewLine}");
                }
            }
        }
    }

    /// <summary>
    /// Duration validation. It returns localized error lines, and an empty string means the values
    /// are valid for saving.
    /// </summary>
    private async Task<string> Validate(string hoursText, string minutesText, Guid projectId, Guid? parentProjectId, Guid? activityId, Organisation org)
    {
        var errors = new System.Text.StringBuilder();
        // Verify the hours text field
        if (string.IsNullOrEmpty(hoursText) && string.IsNullOrEmpty(minutesText))
        {
            errors.Append($"{L10n.Localize("ValidateTime")}{Environment.NewLine}");
        }
        else
        {
            if (!string.IsNullOrEmpty(hoursText))
            {
                // In decimal-hours mode the hours must parse as a non-negative decimal. Otherwise
                // they must be a non-negative integer.
                if (org.HideEntryOfMinutes)
                {
                    if (!decimal.TryParse(hoursText, out var dhours))
                    {
                        errors.Append($"{L10n.Localize("ValidateHoursDecimal")}{Environment.NewLine}");
                    }
                    else if (dhours < 0)
                    {
                        errors.Append($"{L10n.Localize("ValidatePositiveHours")}{Environment.NewLine}");
                    }
                }
                else if (!int.TryParse(hoursText, out var hours))
                {
                    errors.Append($"{L10n.Localize("ValidateHours")}{Environment.NewLine}");
                }
                else if (hours < 0)
                {
                    errors.Append($"{L10n.Localize("ValidatePositiveHours")}{Environment.NewLine}");
                }
            }

            // The decimal-hours path always passes minutes as "0", so the both-empty check above
            // cannot catch empty hours there. This check does.
            if (org.HideEntryOfMinutes && string.IsNullOrEmpty(hoursText))
            {
                errors.Append($"{L10n.Localize("ValidateHoursDecimal")}{Environment.NewLine}");
            }

            // Verify the minutes text field
            if (!string.IsNullOrEmpty(minutesText))
            {
                // Minutes must be an integer from 0 to 59. 75, for example, fails the upper bound.
                if (!int.TryParse(minutesText, out var minutes))
                {
                    errors.Append($"{L10n.Localize("ValidateMinutes")}{Environment.NewLine}");
                }
                else
                {
                    if (minutes > 59)
                    {
                        errors.Append($"{L10n.Localize("ValidateMinutesMaxValue")}{Environment.NewLine}");
                    }
                    if (minutes < 0)
                    {
                        errors.Append($"{L10n.Localize("ValidatePositiveMinutes")}{Environment.NewLine}");
                    }
                }
            }
        }

        // In duration mode only the picked date is compared, so any date after today fails.
        if (org.DisallowFutureTimeEntries)
        {
            var date = new DateTime(this.datePicker.Date.Value.Year, this.datePicker.Date.Value.Month, this.datePicker.Date.Value.Day, 0, 0, 0, 0);
            var todayEnd = DateTime.Today.AddDays(1).AddTicks(-1);
            if (date > todayEnd || date > todayEnd)
            {
                errors.Append($"{L10n.Localize("ValidationFuture")}{Environment.NewLine}");
            }
        }
        this.ValidateProjectActivityAndComments(projectId, parentProjectId, activityId, errors, org);

        if (org.RequireComment && string.IsNullOrEmpty(this.commentEntry.Text))
        {
            errors.Append($"{L10n.Localize("ValidateRequireComment")}{Environment.NewLine}");
        }

        // Validate time tracking code
        if (!org.HideTimeTrackingCode && await IsTimeTrackingCodeRequired(parentProjectId, projectId))
        {
            var timeTrackingCode = this.timeTrackingCodePicker?.SelectedItem as string;
            if (string.IsNullOrEmpty(timeTrackingCode))
            {
                errors.Append($"{L10n.Localize("MustSelectTimeTrackingCode")}{Environment.NewLine}");
            }
        }

        // Validate Location
        if (!org.HideLocationSelection == true)
        {
            var location = this.locationPicker?.SelectedItem as string;
            if (string.IsNullOrEmpty(location))
            {
                errors.Append($"{L10n.Localize("MustSelectLocation")}{Environment.NewLine}");
            }
        }

        if (await IsProjectActivityRequired(parentProjectId, projectId))
        {
            if (!(activityId.HasValue && activityId != Guid.Empty))
            {
                errors.Append($"{L10n.Localize("MustSelectActivity")}{Environment.NewLine}");
            }
        }

        return errors.ToString();
    }

    /// <summary>
    /// Checks shared by both validations: a parent is required when subprojects are enabled, a
    /// project or subproject is always required, an activity is required when the organisation says
    /// so, and comments are limited to 140 characters.
    /// </summary>
    private void ValidateProjectActivityAndComments(Guid projectId, Guid? parentProjectId, Guid? activityId, System.Text.StringBuilder errors, Organisation org)
    {
        if (org.SubprojectsEnabled)
        {
            // A null Id (nothing selected) and Guid.Empty (selected but not found in
            // parentProjects) both count as missing.
            if (!parentProjectId.HasValue || parentProjectId == Guid.Empty)
            {
                errors.Append(L10n.Localize("ValidateSelectProject"));
                errors.Append(System.Environment.NewLine);
            }
        }

        // The message depends on the mode: without subprojects it asks for a project, and with
        // them it asks for a subproject.
        if (projectId == Guid.Empty)
        {
            if (!org.SubprojectsEnabled)
            {
                errors.Append(L10n.Localize("ValidateSelectProject"));
                errors.Append(System.Environment.NewLine);
            }
            else
            {
                errors.Append(L10n.Localize("ValidateSelectSubProject"));
                errors.Append(System.Environment.NewLine);
            }
        }

        if (org.ActivityEntryRequired == true)
        {
            if (!(activityId.HasValue && activityId != Guid.Empty))
            {
                errors.Append(L10n.Localize("ValidateSelectActivity"));
                errors.Append(System.Environment.NewLine);
            }
        }

        // Validate comment
        if (!string.IsNullOrEmpty(this.commentEntry.Text) && this.commentEntry.Text.Length > 140)
        {
            // The localized text is used as a format string, with the comment's actual length
            // inserted. A 150-character comment gives a message containing 150.
            var validateComment = L10n.Localize("ValidateComment");
            if (validateComment != null)
            {
                errors.Append(string.Format(validateComment, this.commentEntry.Text.Length));
            }
        }
    }

    /// <summary>
    /// Takes the name of the selected Project and looks it up in projects by name. The first
    /// project with that name wins, and Guid.Empty is returned when nothing is selected or nothing
    /// matches.
    /// </summary>
    private Guid GetSelectedProjectId()
    {
        if (this.projectPicker.SelectedIndex == -1)
        {
            return Guid.Empty;
        }

        var projectName = (this.projectPicker.SelectedItem as Project).Name;

        Guid selectedProjectId = Guid.Empty;
        if (this.projects != null)
        {
            var project = this.projects.FirstOrDefault(p => p.Name == projectName);
            if (project != null)
            {
                selectedProjectId = project.Id;
            }
        }

        return selectedProjectId;
    }

    /// <summary>
    /// Returns null when nothing is selected, or Guid.Empty when the selected name is not found
    /// among parentProjects.
    /// </summary>
    private Guid? GetSelectedParentProjectId()
    {
        if (parentProjectPicker?.SelectedIndex == -1)
        {
            return null;
        }

        var parentProjectName = (this.parentProjectPicker?.SelectedItem as Project).Name;

        Guid selectedParentProjectId = Guid.Empty;
        if (parentProjects != null)
        {
            var project = this.parentProjects.Where(p => p.Name == parentProjectName).FirstOrDefault();
            if (project != null)
            {
                selectedParentProjectId = project.Id;
            }
        }

        return selectedParentProjectId;
    }
    /// <summary>
    /// The localized "None" and an empty selection both map to null. Any other name is looked up in
    /// activities, and the first match supplies the Id.
    /// </summary>
    private Guid? GetSelectedActivityId()
    {
        if (this.activityPicker.SelectedIndex == -1)
        {
            return null;
        }

        var activityName = this.activityPicker.SelectedItem as string;
        Guid? selectedActivityId = null;
        if (activityName != L10n.Localize("None"))
        {
            var activity = this.activities.Where(a => a.Name == activityName).FirstOrDefault();
            selectedActivityId = activity.Id;
        }

        return selectedActivityId;
    }

    /// <summary>
    /// Same mapping as for activities: "None" or no selection gives null, and any other name is
    /// looked up among the hourly rates.
    /// </summary>
    private Guid? GetSelectedHourlyRateId()
    {
        if (this.hourlyRatePicker.SelectedIndex == -1)
        {
            return null;
        }

        var hourlyRateName = this.hourlyRatePicker.SelectedItem as string;
        Guid? selectedHourlyRateId = null;
        if (hourlyRateName != L10n.Localize("None"))
        {
            var hourlyRate = this.hourlyRates.Where(a => a.Name == hourlyRateName).FirstOrDefault();
            selectedHourlyRateId = hourlyRate.Id;
        }

        return selectedHourlyRateId;
    }

    /// <summary>
    /// An unmatched code yields null through the null-conditional access, rather than an error.
    /// </summary>
    private Guid? GetSelectedTimeTrackingCodeId()
    {
        if (this.timeTrackingCodePicker.SelectedIndex == -1)
        {
            return null;
        }

        var timeTrackingCode = this.timeTrackingCodePicker.SelectedItem as string;
        Guid? selectedTimeTrackingCodeId = null;
        if (timeTrackingCode != L10n.Localize("None"))
        {
            var selectedCode = this.timeTrackingCodes.Where(a => a.Code == timeTrackingCode).FirstOrDefault();
            selectedTimeTrackingCodeId = selectedCode?.Id;
        }

        return selectedTimeTrackingCodeId;
    }

    /// <summary>
    /// Maps the selected location name to its Id through the locations loaded for the current
    /// project. "None" or no selection gives null.
    /// </summary>
    private Guid? GetSelectedLocationId()
    {
        if (this.locationPicker.SelectedIndex == -1)
        {
            return null;
        }

        var location = this.locationPicker.SelectedItem as string;
        Guid? selectedLocationId = null;
        if (location != L10n.Localize("None"))
        {
            var locationInfo = this.locations.Where(l => l.LocationName == location).FirstOrDefault();
            selectedLocationId = locationInfo.Id;
        }

        return selectedLocationId;
    }
    /// <summary>
    /// Parses the minutes from the first space-separated token of the item. For example, "30
    /// Minutes BreakTime" gives 30. No selection or unparsable text gives 0, so the result is never
    /// null.
    /// </summary>
    private int? GetSelectedBreakTime()
    {
        int selectedBreakTime = 0;
        if (this.breakTimePicker.SelectedIndex == -1)
        {
            return selectedBreakTime;
        }

        var breakTimeString = this.breakTimePicker.SelectedItem as string ?? string.Empty;
        if(int.TryParse(breakTimeString.Split(' ')[0], out int breakTime))
        {
            selectedBreakTime = breakTime;
        }

        return selectedBreakTime;
    }

    /// <summary>
    /// Handles user project changes by reloading the activities and locations for that project. A
    /// selection that resolves to Guid.Empty is ignored.
    /// </summary>
    private async void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this._isInitializing) return;

        Guid projectId = this.GetSelectedProjectId();
        var org = await this.OrgCtx.GetAsync();
        if (projectId != Guid.Empty)
        {
            await this.FillActivityDropdownList(projectId, org);
            await this.SetupLocationPicker(projectId, org);
        }
    }

    /// <summary>
    /// Reloads the activities for a project from the subproject or flat service, according to the
    /// organisation. Where the localized "None" goes depends on the default-first and required
    /// flags. Nothing is loaded when org is null.
    /// </summary>
    private async Task FillActivityDropdownList(Guid projectId, Organisation org)
    {
        if (this.activityPicker != null)
        {
            this.activityPicker.Text = string.Empty;
        }

        this.activityPicker?.ClearLogicalChildren();

        if (org != null)
        {
            string none;
            if (org.SubprojectsEnabled)
            {
                this.activities = await new LanvoLix.Services.ActivityService().GetActivitiesSubProject(projectId.ToString());
            }
            else
            {
                this.activities = await new LanvoLix.Services.ActivityService().GetActivities(projectId.ToString());
            }

            foreach (var activtity in this.activities)
            {
                activtity.Name = WebUtility.HtmlDecode(activtity.Name);
            }
            this.activityComboboxItems = new ObservableCollection<string>();
            foreach (var activity in this.activities)
            {
                var item = activity.Name ?? string.Empty;
                this.activityComboboxItems.Add(item);
            }

            none = L10n.Localize("None");
            // With neither flag set, "None" goes first. For example, activities A and B give
            // [None, A, B].
            if (!org.DisplayFirstActivityAsDefault && !org.ActivityEntryRequired)
            {
                if (none is not null)
                {
                    this.activityComboboxItems.Insert(0, none);
                }
            }
            else
            {
                // With the default-first flag, the list is assigned and A selected before "None"
                // is appended, giving [A, B, None] unless activity entry is required. With only
                // the required flag the list is [A, B], with no "None".
                if (org.DisplayFirstActivityAsDefault && this.activityComboboxItems != null && this.activityComboboxItems.Count > 0)
                {
                    this.activityPicker.ItemsSource = this.activityComboboxItems.ToList();
                    this.activityPicker.SelectedIndex = 0;
                }

                if (!org.ActivityEntryRequired)
                {
                    this.activityComboboxItems?.Add(none ?? string.Empty);
                }
            }

            if (this.activityPicker != null && this.activityComboboxItems != null)
            {
                // The final assignment always replaces the items with a List copy that includes
                // any "None" added above.
                this.activityPicker.ItemsSource = this.activityComboboxItems.ToList();
            }
        }
    }

    /// <summary>
    /// The date from the picker, sent with the saved message. Reading Value throws if the picker
    /// has no date.
    /// </summary>
    public DateTime SelectedDate
    {
        get
        {
            return this.datePicker.Date.Value;
        }
    }
}
