/*
 * Shows a form for creating or editing a single expense item and sends it to ExpenseEntryService.
 * Each time the page appears, OnAppearing checks the login, rebuilds every control in SetupPageUI
 * and, in edit mode, copies the stored entry into the controls. The project, parent-project and
 * activity pickers are chained: choosing a parent loads its sub-projects, and choosing a project
 * loads its activities. The handlers write the chosen items into the view model, and Validate and
 * the two entry builders read them from there. Save validates the form first, then posts a new
 * entry or puts the edited one, and closes the modal only when the service reports success.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using Syncfusion.Maui.Inputs;
using System.Text;
using System.Text.Json;
using Activity = LanvoLix.Models.Activity2;

namespace LanvoLix
{
    /// <summary>
    /// Whether the page edits or creates depends only on whether viewModel.ExpenseItemEntry is set,
    /// which happens only in the constructor that takes an entry.
    /// </summary>
    public class ExpenseEntryPage : LanvoLixBasePage
    {
        /// <summary>
        /// Holds the last project list fetched for the project picker: either every project or the
        /// sub-projects of one parent.
        /// </summary>
        private List<Project>? projects;
        /// <summary>
        /// GetSelectedParentProjectId looks up parent Ids by name in this list, so the list must be
        /// filled before a parent can resolve to an Id.
        /// </summary>
        private List<Project>? parentProjects;

        private ExpenseItemEntryPageViewModel viewModel;
        private DatePicker datePicker;
        private SfComboBox projectPicker;
        private SfComboBox parentProjectPicker;
        private SfComboBox activityPicker;
        /// <summary>
        /// The picker is given a List copy of this collection rather than the collection itself.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Project> projectComboboxItems;
        private System.Collections.ObjectModel.ObservableCollection<Project> parentProjectComboboxItems;
        private Entry costsEntry;
        private Entry descriptionEntry;
        private Entry notesEntry;
        private Button saveButton;
        private Button cancelButton;
        private Grid buttonGrid;


        /// <summary>
        /// Create mode: ExpenseItemEntry stays null, so SaveExpenseItemEntry posts a new entry.
        /// Both constructors force the whole application into the light theme.
        /// </summary>
        public ExpenseEntryPage()
        {
            Microsoft.Maui.Controls.Application.Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;

            viewModel = new ExpenseItemEntryPageViewModel();
        }


        /// <summary>
        /// Edit mode: the entry object is kept and later changed in place by
        /// UpdateModifiedExpenseItemEntry.
        /// </summary>
        public ExpenseEntryPage(ExpenseItemEntry expenseItemEntry)
        {
            Microsoft.Maui.Controls.Application.Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;

            //Edit
            viewModel = new ExpenseItemEntryPageViewModel();
            viewModel.ExpenseItemEntry = expenseItemEntry;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // When the user is not logged in, the window root is replaced with AppShell unless it
            // already is one. The method then goes on to build the page.
            if (await LoginManager.IsLoggedInAsync() == false)
            {
                if (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault() is { } window)
                {
                    if (window.Page?.GetType() != typeof(AppShell))
                    {
                        window.Page = new AppShell();
                    }
                }
            }

            var org = await OrgCtx.GetAsync();

            // The controls are created here rather than in a constructor, so every appearance
            // builds new pickers and entries and replaces Content.
            await SetupPageUI(org);

            // The fields are filled only after SetupPageUI has created the controls, because the
            // population code assigns to those controls.
            if (viewModel?.ExpenseItemEntry != null)
            {
                await PopulateUpdateFields();
            }
        }

        /// <summary>
        /// Returns true only when the "FilterMode" preference holds exactly "FilterEnabled". A
        /// missing key or any other value returns false.
        /// </summary>
        bool FilterEnabled()
        {
            if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("FilterMode"))
            {
                if (Microsoft.Maui.Storage.Preferences.Default.Get("FilterMode", "") is string filterMode)
                {
                    if (filterMode == "FilterEnabled")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private async Task GetProjects()
        {
            viewModel.Projects = await new ProjectService().GetProjects();
        }

        /// <summary>
        /// Replaces viewModel.Activities with the project's activities, decodes HTML entities in
        /// their names (for example "R&amp;amp;D" becomes "R&amp;D"), and then adds the "None"
        /// entry the organisation allows.
        /// </summary>
        private async Task GetActivities(Guid projectId)
        {
            viewModel.Activities = await new ActivityService().GetActivities(projectId.ToString());

            foreach (var activity in viewModel.Activities)
            {
                activity.Name = System.Net.WebUtility.HtmlDecode(activity.Name);
            }

            await applyOrgSettingToActivityList();
        }

        /// <summary>
        /// The "None" placeholder uses Guid.Empty as its Id. Validate and both entry builders treat
        /// that Id as no activity. With neither flag set, None goes first. If
        /// DisplayFirstActivityAsDefault is set, the first real activity is preselected. If entry
        /// is not required, None is added last. If entry is required, None is never added.
        /// </summary>
        private async Task applyOrgSettingToActivityList()
        {
            var noActivity = L10n.Localize("None");
            var org = await OrgCtx.GetAsync();

            // The preselection happens before None is appended, so it can never pick the
            // placeholder.
            if (!org.DisplayFirstActivityAsDefault && !org.ActivityEntryRequired)
            {
                viewModel.Activities?.Insert(0, new Activity { Id = Guid.Empty, Name = noActivity });
            }
            else
            {
                if (org.DisplayFirstActivityAsDefault)
                {
                    // When the list is empty, FirstOrDefault returns null and nothing is
                    // preselected.
                    viewModel.SelectedActivity = viewModel.Activities?.FirstOrDefault();
                }
                if (!org.ActivityEntryRequired)
                {
                    viewModel.Activities?.Add(new Activity { Id = Guid.Empty, Name = noActivity });
                }
            }
        }

        /// <summary>
        /// Fills viewModel.Projects first, so both project pickers start from the full list. The
        /// fill methods below may replace those lists.
        /// </summary>
        private async Task SetupPageUI(Organisation org)
        {
            await GetProjects();

            projectPicker = new SfComboBox
            {
                Placeholder = L10n.Localize("SelectProject") ?? string.Empty,
                VerticalOptions = LayoutOptions.Center
            };

            projectPicker.ItemsSource = viewModel.Projects ?? new List<Project>();
            projectPicker.DisplayMemberPath = "Name";
            projectPicker.SelectedValuePath = "Id";
            // FilterEnabled reads the preference on every call, so one setting decides both
            // filtering and typing for each picker.
            projectPicker.IsFilteringEnabled = FilterEnabled();
            projectPicker.IsEditable = FilterEnabled();
            projectPicker.TextSearchMode = ComboBoxTextSearchMode.Contains;
            // The handler is attached before any fill method replaces ItemsSource, so later
            // selections in this picker always reach it.
            projectPicker.SelectionChanged += ProjectPicker_SelectedIndexChanged;

            parentProjectPicker = new SfComboBox
            {
                Placeholder = L10n.Localize("SelectProject") ?? string.Empty,
                VerticalOptions = LayoutOptions.Center
            };

            parentProjectPicker.ItemsSource = viewModel.Projects ?? new List<Project>();
            parentProjectPicker.DisplayMemberPath = "Name";
            parentProjectPicker.SelectedValuePath = "Id";
            parentProjectPicker.IsFilteringEnabled = FilterEnabled();
            parentProjectPicker.IsEditable = FilterEnabled();
            parentProjectPicker.TextSearchMode = ComboBoxTextSearchMode.Contains;
            parentProjectPicker.SelectionChanged += ParentProjectPicker_SelectedIndexChanged;

            // In sub-project mode, the parent picker lists parent projects and the project picker
            // lists the selected parent's sub-projects. Otherwise the parent picker is hidden and
            // the project picker lists every project.
            if (org.SubprojectsEnabled)
            {
                await FillParentProjectDropdownList();
                
                if (parentProjectPicker != null)
                {
                    parentProjectPicker.IsVisible = true;
                }

                if (projectPicker != null)
                {
                    var selectSubProjectText = L10n.Localize("SelectSubProject");
                    if (selectSubProjectText != null)
                    {
                        projectPicker.Placeholder = selectSubProjectText;
                    }
                }

                // When no parent is selected, GetSelectedParentProjectId returns null and
                // FillSubProjectsDropdownList does nothing, so the project picker keeps its
                // earlier list.
                await FillSubProjectsDropdownList(GetSelectedParentProjectId());
            }
            else
            {
                await FillProjectDropdownList();

                if (parentProjectPicker != null)
                {
                    parentProjectPicker.IsVisible = false;
                }
            }

            activityPicker = new SfComboBox
            {
                Placeholder = L10n.Localize("SelectActivity") ?? string.Empty,
                VerticalOptions = LayoutOptions.Center
            };

            activityPicker.ItemsSource = viewModel.Activities ?? new List<Activity>();
            activityPicker.DisplayMemberPath = "Name";
            activityPicker.SelectedValuePath = "Id";
            activityPicker.IsFilteringEnabled = FilterEnabled();
            activityPicker.IsEditable = FilterEnabled();
            activityPicker.TextSearchMode = ComboBoxTextSearchMode.Contains;
            // Clearing the combo box leaves SelectedItem null, and in that case the view model
            // keeps its previous activity.
            activityPicker.SelectionChanged += (object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e) => {
                if (activityPicker.SelectedItem != null)
                {
                    viewModel.SelectedActivity = (Activity)activityPicker.SelectedItem;
                }
            };

            // The "D" format shows the date in the long date pattern of the current culture.
            datePicker = new DatePicker() { Format = "D" };

            descriptionEntry = new Entry
            {
                TextColor = Colors.Black
            };
            costsEntry = new Entry
            {
                TextColor = Colors.Black,
                Keyboard = Microsoft.Maui.Keyboard.Numeric
            };

            // Limits the typed cost to two decimal places. Validate still checks that the text
            // parses as a decimal.
            costsEntry.Behaviors.Add(new LimitNumericDecimalPlacesBehavior
            {
                MaxNumberOfDecimalPlaces = 2
            });

            notesEntry = new Entry
            {
                TextColor = Colors.Black
            };

            StackLayout sl = new StackLayout
            {
                Spacing = 3,
                Children =
                {
               new Label { TextColor =Colors.Black, HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("SelectDate")
               },
               datePicker,
               parentProjectPicker,
               projectPicker,
               activityPicker,
               new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterDescription") , TextColor =Colors.Black },
               descriptionEntry,
               new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterCosts") , TextColor =Colors.Black },
               costsEntry,
               new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterNotes") , TextColor =Colors.Black },
               notesEntry,
                }
            };

            saveButton = new Button
            {
                Text = L10n.Localize("SaveButton"),
                Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"]
            };

            cancelButton = new Button
            {
                Text = L10n.Localize("CancelButton"),
                Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"],
            };

            buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                ColumnSpacing = 10,
                RowDefinitions = {
                new RowDefinition { Height=GridLength.Auto }
                },
                ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(50,GridUnitType.Star)},
                new ColumnDefinition { Width = new GridLength(50,GridUnitType.Star) }
                }
            };

            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 0,
                    Children =
                {
                    new PageTitleModal
                    {
                        HorizontalOptions = LayoutOptions.Fill
                    },
                    new StackLayout
                    {
                        BackgroundColor = Colors.White,
                        Padding = new Thickness (10, 40, 10, 10),
                        VerticalOptions = LayoutOptions.Start,
                        Children =
                        {
                            sl,
                            buttonGrid
                        }
                    }
                }
                }
            };

            // Apply theme-aware colors after setting content
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);
        }

        /// <summary>
        /// Fetches every project, decodes HTML entities in the names and gives the picker a list
        /// copy. The result is also stored in the projects field.
        /// </summary>
        private async Task FillProjectDropdownList()
        {
            if (projectPicker != null)
            {
                projectPicker.ClearLogicalChildren();
            }

            projects = await new ProjectService().GetProjects();

            foreach (var project in projects)
            {
                project.Name = System.Net.WebUtility.HtmlDecode(project.Name);
            }

            projectComboboxItems = new System.Collections.ObjectModel.ObservableCollection<Project>(projects);

            if (projectComboboxItems != null && projectPicker != null)
            {
                projectPicker.ItemsSource = projectComboboxItems.ToList();
            }
        }

        /// <summary>
        /// Stores the parent list in both the field and the view model. PopulateUpdateFields
        /// selects from the view model copy, and the name-to-Id lookup reads the field.
        /// </summary>
        private async Task FillParentProjectDropdownList()
        {
            parentProjects = await new ProjectService().GetParentProjects();

            viewModel.ParentProjects = parentProjects;

            // Names are decoded in place on the shared objects, so the field and
            // viewModel.ParentProjects both see the decoded names.
            foreach (var parentProject in parentProjects)
            {
                parentProject.Name = System.Net.WebUtility.HtmlDecode(parentProject.Name);
            }

            parentProjectComboboxItems = new System.Collections.ObjectModel.ObservableCollection<Project>(parentProjects);

            if (parentProjectPicker != null)
            {
                parentProjectPicker.ClearLogicalChildren();

                parentProjectPicker.ItemsSource = parentProjectComboboxItems.ToList();
            }
        }

        /// <summary>
        /// Copies the stored entry into the controls in picker order: parent, project, activities
        /// for the entry's project, then the date, text and cost fields.
        /// </summary>
        private async Task PopulateUpdateFields()
        {
            if (viewModel?.ExpenseItemEntry != null)
            {
                if (parentProjectPicker != null)
                {
                    // Both pickers look up the item in the view model lists by Id. When nothing
                    // matches, the selection is set to null.
                    parentProjectPicker.SelectedItem = viewModel.ParentProjects?.Where(a => a.Id == viewModel.ExpenseItemEntry.ParentProjectId)?.FirstOrDefault();
                }

                if (projectPicker != null)
                {
                    projectPicker.SelectedItem = viewModel.Projects?.Where(a => a.Id == viewModel.ExpenseItemEntry.ProjectId)?.FirstOrDefault();
                }

                // Activities are loaded directly for the stored ProjectId, so the activity can be
                // selected even before any picker event has run.
                await GetActivities(viewModel.ExpenseItemEntry.ProjectId);

                if (viewModel.Activities != null && viewModel.Activities.Any())
                {
                    if (activityPicker != null)
                    {
                        activityPicker.SelectedItem = viewModel.Activities?.Where(a => a.Id == viewModel.ExpenseItemEntry.ActivityId)?.FirstOrDefault();
                    }
                }

                if (datePicker != null)
                {
                    datePicker.Date = viewModel.ExpenseItemEntry.Date;
                }

                if (descriptionEntry != null)
                {
                    descriptionEntry.Text = viewModel.ExpenseItemEntry.Description;
                }

                if (costsEntry != null)
                {
                    // ToString uses the current culture, so 12.5 appears as "12,5" under a
                    // comma-decimal culture. Validate and Convert.ToDecimal parse it with that
                    // same culture.
                    costsEntry.Text = viewModel.ExpenseItemEntry.Cost.ToString();
                }

                if (notesEntry != null)
                {
                    notesEntry.Text = viewModel.ExpenseItemEntry.Notes;
                }
            }
        }

        /// <summary>
        /// SelectedValue holds the project Id because SelectedValuePath is "Id". A missing value,
        /// or one that does not parse as a Guid, empties the activity list.
        /// </summary>
        private async void ProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (projectPicker != null && activityPicker != null)
            {
                // Cleared first so that an activity from the previous project is never saved with
                // the new project.
                viewModel.SelectedActivity = null;
                if (projectPicker.SelectedValue != null && Guid.TryParse(projectPicker.SelectedValue.ToString(), out var projectId))
                {
                    viewModel.SelectedProject = projectPicker.SelectedItem as Project;
                    
                    await GetActivities(projectId);

                    activityPicker.ItemsSource = viewModel.Activities ?? new List<Activity>();

                    // ExpenseItemEntry.ActivityId is non-null only in edit mode, and then the
                    // stored activity is selected again after the list reloads.
                    if (viewModel.ExpenseItemEntry?.ActivityId != null)
                    {
                        activityPicker.SelectedItem = viewModel.Activities?.Where(a => a.Id == viewModel.ExpenseItemEntry.ActivityId)?.FirstOrDefault();
                    }
                }
                else
                {
                    activityPicker.ItemsSource = new List<string>();
                }
            }
        }

        private async void ParentProjectPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Guid? parentProjectId = GetSelectedParentProjectId();
            await FillSubProjectsDropdownList(parentProjectId);
        }

        /// <summary>
        /// A null Id leaves the project picker unchanged. Any other Id, including Guid.Empty,
        /// clears the picker text and loads that parent's sub-projects.
        /// </summary>
        private async Task FillSubProjectsDropdownList(Guid? parentProjectId)
        {
            if (parentProjectId.HasValue)
            {
                projectPicker?.ClearLogicalChildren();

                if (projectPicker != null)
                {
                    projectPicker.Text = string.Empty;
                }

                projects = await new ProjectService().GetSubProjects(parentProjectId.Value);

                foreach (var project in projects)
                {
                    project.Name = System.Net.WebUtility.HtmlDecode(project.Name);
                }

                projectComboboxItems = new System.Collections.ObjectModel.ObservableCollection<Project>(projects);

                if (projectPicker != null)
                {
                    projectPicker.ItemsSource = projectComboboxItems.ToList();
                    // ProjectId is a Guid, because GetActivities takes it as one, so this check
                    // passes only when an entry is being edited.
                    if (viewModel.ExpenseItemEntry?.ProjectId != null)
                    {
                        projectPicker.SelectedItem = viewModel.Projects?.Where(a => a.Id == viewModel.ExpenseItemEntry.ProjectId)?.FirstOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected. Otherwise it records the selected parent in the
        /// view model and finds its Id by matching names in parentProjects. When no name matches,
        /// it returns Guid.Empty.
        /// </summary>
        private Guid? GetSelectedParentProjectId()
        {
            if (parentProjectPicker?.SelectedIndex == -1)
                return null;

            var projectName = (parentProjectPicker?.SelectedItem as Project)?.Name;
            viewModel.SelectedParentProject = parentProjectPicker.SelectedItem as Project;

            Guid parentProjectId = Guid.Empty;

            if (parentProjects != null)
            {
                // Matching is by name, so if two parent projects share a name, the first one's Id
                // is returned.
                var proj = parentProjects.Where(p => p.Name == projectName).FirstOrDefault();

                if (proj != null)
                {
                    parentProjectId = proj.Id;
                }
            }

            return parentProjectId;
        }

        /// <summary>
        /// Closes the page only when it sits on the modal stack. Otherwise the click does nothing.
        /// </summary>
        private async void CancelButton_Clicked(object? sender, EventArgs e)
        {
            if (Shell.Current.Navigation.ModalStack.Any())
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// The button stays disabled while a save runs so that a second tap cannot send a duplicate
        /// request. The finally block enables it again even if Save throws.
        /// </summary>
        private async void SaveButton_Clicked(object? sender, EventArgs e)
        {
            saveButton.IsEnabled = false;
            try
            {
                await Save();
            }
            finally
            {
                saveButton.IsEnabled = true;
            }
        }

        public DateTime SelectedDate
        {
            // Reading Value throws InvalidOperationException if the picker's date is null.
            get { return datePicker.Date.Value; }
        }

        /// <summary>
        /// Every validation message is gathered into one string and shown in a single alert. Saving
        /// runs only when that string is empty.
        /// </summary>
        private async Task Save()
        {
            string errorText = await Validate();

            if (string.IsNullOrEmpty(errorText))
            {
                await SaveExpenseItemEntry();

            }
            else
            {
                await DisplayAlert(L10n.Localize("Error"), errorText, "OK");
            }
        }

        /// <summary>
        /// A POST sends a newly built entry, and a PUT sends the edited one. On failure the page
        /// stays open and nothing is shown. Save does not use the returned flag.
        /// </summary>
        private async Task<bool> SaveExpenseItemEntry()
        {
            bool saved;

            if (viewModel.ExpenseItemEntry == null)
            {
                ExpenseItemEntry expenseItemEntry = CreateExpenseItemEntry();

                saved = await new ExpenseEntryService().PostExpenseItemEntry(expenseItemEntry);
            }
            else
            {
                ExpenseItemEntry expenseItemEntry = UpdateModifiedExpenseItemEntry();

                saved = await new ExpenseEntryService().PutExpenseItemEntry(expenseItemEntry);
            }

            if (saved)
            {
                //If in a modal
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await Navigation.PopModalAsync();
                }
                
                // The message is sent after a successful save whether or not a modal was popped.
                WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
            }

            return saved;
        }

        /// <summary>
        /// Changes the view model's own entry object. After a failed PUT, the in-memory entry still
        /// holds the form values. Created is set again to the current time.
        /// </summary>
        private ExpenseItemEntry UpdateModifiedExpenseItemEntry()
        {
            ExpenseItemEntry expenseItemEntry = viewModel.ExpenseItemEntry;
            // .Date removes the time of day, so only the calendar date is stored.
            expenseItemEntry.Date = datePicker.Date.Value.Date;
            expenseItemEntry.Cost = Convert.ToDecimal(costsEntry?.Text);
            // Validate has already rejected a missing project, so SelectedProject is non-null
            // here.
            expenseItemEntry.ProjectId = viewModel.SelectedProject.Id;
            expenseItemEntry.ParentProjectId = viewModel.SelectedParentProject?.Id;
            
            // Both a missing activity and the "None" placeholder (Guid.Empty) are stored as a null
            // ActivityId.
            if (viewModel.SelectedActivity != null && viewModel.SelectedActivity.Id != Guid.Empty)
            {
                expenseItemEntry.ActivityId = viewModel.SelectedActivity.Id;
            }
            else
            {
                expenseItemEntry.ActivityId = null;
            }

            expenseItemEntry.Description = descriptionEntry?.Text;
            expenseItemEntry.Notes = notesEntry?.Text;
            // The user Id comes from the "UserId" preference and is empty when that key is
            // missing.
            expenseItemEntry.ApplicationUserId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");
            expenseItemEntry.Created = DateTime.Now;

            return expenseItemEntry;
        }

        private ExpenseItemEntry CreateExpenseItemEntry()
        {
            // Gets a new random Id. In ActivityId, a null SelectedActivity gives null?.Id, which
            // is not equal to Guid.Empty, so the second branch also yields null. A placeholder
            // gives Guid.Empty, which is mapped to null.
            ExpenseItemEntry expenseItemEntry = new ExpenseItemEntry()
            {
                Id = Guid.NewGuid(),
                Date = datePicker.Date.Value.Date,
                ParentProjectId = viewModel.SelectedParentProject?.Id,
                ProjectId = viewModel.SelectedProject.Id,
                ActivityId = viewModel.SelectedActivity?.Id == Guid.Empty ? null : viewModel.SelectedActivity?.Id,
                Cost = Convert.ToDecimal(costsEntry.Text),
                Description = descriptionEntry.Text,
                Notes = notesEntry.Text,
                ApplicationUserId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", ""),
                Created = DateTime.Now
            }; 

            return expenseItemEntry;
        }

        /// <summary>
        /// The checks are independent, so several messages can be added together. When both a
        /// parent and a project are missing in sub-project mode, the same project message appears
        /// twice.
        /// </summary>
        private async Task<string> Validate()
        {
            StringBuilder sb = new StringBuilder();

            // Text up to 140 characters passes. A 150-character description adds the localized
            // message formatted with 150.
            if (!string.IsNullOrEmpty(descriptionEntry.Text) && descriptionEntry.Text.Length > 140)
            {
                sb.Append(string.Format(L10n.Localize("ValidateDescription"), descriptionEntry.Text.Length));
            }

            // An empty cost and a cost that fails decimal.TryParse with the current culture give
            // the same message. So "abc" fails, and "12.50" passes under a dot-decimal culture.
            if (string.IsNullOrEmpty(costsEntry.Text))
            {
                sb.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);
            }
            else if(!string.IsNullOrEmpty(costsEntry.Text) && !decimal.TryParse(costsEntry.Text, out _))
            {
                sb.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);
            }

            if (viewModel.SelectedProject == null)
            {
                sb.Append(L10n.Localize("ValidateSelectProject") + Environment.NewLine);
            }

            var org = await OrgCtx.GetAsync();

            if (org.SubprojectsEnabled && viewModel.SelectedParentProject == null)
            {
                sb.Append(L10n.Localize("ValidateSelectProject") + Environment.NewLine);
            }

            // Under the organisation rule, the Guid.Empty "None" entry counts as no activity.
            if (org.ActivityEntryRequired)
            {
                if (viewModel.SelectedActivity == null || viewModel.SelectedActivity.Id == Guid.Empty)
                {
                    sb.Append(L10n.Localize("ValidateSelectActivity") + Environment.NewLine);
                }
            }

            if (!string.IsNullOrEmpty(notesEntry.Text) && notesEntry.Text.Length > 140)
            {
                sb.Append(string.Format(L10n.Localize("ValidateNotes"), notesEntry.Text.Length));
            }
            
            // The project-level rule is checked only when a project is chosen. The parent Id is
            // passed as null outside sub-project mode.
            var projectActivityRequired = viewModel.SelectedProject != null && await IsProjectActivityRequired(viewModel.SelectedParentProject?.Id, viewModel.SelectedProject.Id);

            if (projectActivityRequired)
            {
                if (viewModel.SelectedActivity == null || viewModel.SelectedActivity.Id == Guid.Empty)
                {
                    sb.Append(L10n.Localize("MustSelectActivity") + Environment.NewLine);
                }
            }

            return sb.ToString();
        }
    }
}
