/*
 * Builds the mileage form in code on the page's first appearance and loads the vehicles and
 * projects. The pickers cascade through their SelectionChanged handlers: a parent project loads
 * its sub-projects, and a project loads its activities. In edit mode PopulateUpdateFields selects
 * the stored values with the filling flag set, so these handlers stay quiet while it loads each
 * list itself. Saving validates the input, writes it into the entry, posts or puts it, closes the
 * modal and sends a PoppedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using Syncfusion.Maui.Inputs;
using System.Text;

namespace LanvoLix
{
    /// <summary>
    /// Page for creating a new mileage entry or editing an existing one: vehicle, project, activity,
    /// date, the odometer at the start and at the end, and a comment. The distance saved is end minus
    /// start.
    /// </summary>
    public class TravelDistanceEntryPage : LanvoLixBasePage
    {
        /// <summary>
        /// Null for a new entry; the edit constructor sets it, and that choice decides both the
        /// vehicle mileage prefill and whether saving posts or puts.
        /// </summary>
        private TravelDistanceEntry travelDistanceEntry;
        /// <summary>
        /// Kept so edit mode can look up the stored VehicleId without reading the picker's items
        /// back.
        /// </summary>
        private List<Vehicle> vehicles;
        private SfComboBox vehiclePicker;
        private SfComboBox parentProjectPicker;
        private SfComboBox projectPicker;
        private SfComboBox activityPicker;
        private DatePicker datePicker;
        private Entry startEntry;
        private Entry endEntry;
        private Entry commentEntry;
        // Set while the fields are filled from code, so the pickers' handlers leave them alone.
        private bool filling;

        public TravelDistanceEntryPage()
        {
        }

        public TravelDistanceEntryPage(TravelDistanceEntry travelDistanceEntry)
        {
            //Edit
            this.travelDistanceEntry = travelDistanceEntry;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // When not signed in, the window's root is swapped for a new AppShell unless it
            // already is one; the method then carries on.
            if (await LoginManager.IsLoggedInAsync() == false)
            {
                if (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault() is { } window && window.Page is not AppShell)
                {
                    window.Page = new AppShell();
                }
            }

            // Content is null only before the first build, so returning to the page neither
            // rebuilds the form nor overwrites what was typed.
            if (Content == null)
            {
                await SetupPageUI(await OrgCtx.GetAsync());

                if (travelDistanceEntry != null)
                {
                    await PopulateUpdateFields();
                }
            }
        }

        /// <summary>
        /// Every picker shows its items' Name, takes their Id as the selected value and matches
        /// typed text anywhere in the name.
        /// </summary>
        private SfComboBox CreatePicker(string placeholderKey)
        {
            return new SfComboBox
            {
                Placeholder = L10n.Localize(placeholderKey),
                VerticalOptions = LayoutOptions.Center,
                DisplayMemberPath = "Name",
                SelectedValuePath = "Id",
                TextSearchMode = ComboBoxTextSearchMode.Contains
            };
        }

        /// <summary>
        /// Changes the items in place and returns the same list, so the decoded list can be
        /// assigned to ItemsSource in one expression.
        /// </summary>
        private static List<T> Decode<T>(List<T> items, Action<T> decode)
        {
            items.ForEach(decode);
            return items;
        }

        private async Task SetupPageUI(Organisation org)
        {
            // The vehicles are loaded first, because PopulateUpdateFields later looks up the
            // entry's vehicle in this list.
            vehicles = await new VehicleService().GetVehicles();

            vehiclePicker = CreatePicker("SelectVehicle");
            vehiclePicker.ItemsSource = vehicles;
            vehiclePicker.SelectionChanged += VehiclePicker_SelectionChanged;

            parentProjectPicker = CreatePicker("SelectProject");
            // With sub-projects disabled the parent picker stays hidden and projectPicker lists
            // the top-level projects directly.
            parentProjectPicker.IsVisible = org.SubprojectsEnabled;
            // Picking a parent replaces projectPicker's items with that parent's sub-projects,
            // except while filling.
            parentProjectPicker.SelectionChanged += async (s, e) =>
            {
                if (!filling && parentProjectPicker.SelectedItem is Project parent)
                {
                    await FillSubProjects(parent.Id);
                }
            };

            projectPicker = CreatePicker(org.SubprojectsEnabled ? "SelectSubProject" : "SelectProject");
            // Picking a project loads its activities, except while filling.
            projectPicker.SelectionChanged += async (s, e) =>
            {
                if (!filling && projectPicker.SelectedItem is Project project)
                {
                    await FillActivities(project.Id);
                }
            };

            if (org.SubprojectsEnabled)
            {
                // Names arrive HTML-encoded, so "R&amp;D" is shown as "R&D".
                parentProjectPicker.ItemsSource = Decode(await new ProjectService().GetParentProjects(), p => p.Name = System.Net.WebUtility.HtmlDecode(p.Name));
            }
            else
            {
                projectPicker.ItemsSource = Decode(await new ProjectService().GetProjects(), p => p.Name = System.Net.WebUtility.HtmlDecode(p.Name));
            }

            // Stays empty until a project is picked.
            activityPicker = CreatePicker("SelectActivity");

            // "D" is the long date pattern of the current culture.
            datePicker = new DatePicker() { Format = "D" };
            startEntry = new Entry { TextColor = Colors.Black, Keyboard = Keyboard.Numeric };
            // Both odometer fields allow at most two decimal places.
            startEntry.Behaviors.Add(new LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });
            endEntry = new Entry { TextColor = Colors.Black, Keyboard = Keyboard.Numeric };
            endEntry.Behaviors.Add(new LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });
            commentEntry = new Entry { TextColor = Colors.Black };

            var saveButton = new Button { Text = L10n.Localize("SaveButton"), Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"] };
            var cancelButton = new Button { Text = L10n.Localize("CancelButton"), Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"] };
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            // Two equal star columns give Cancel and Save the same width.
            var buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                ColumnSpacing = 10,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new PageTitleModal { HorizontalOptions = LayoutOptions.Fill },
                        new StackLayout
                        {
                            BackgroundColor = Colors.White,
                            Padding = new Thickness(10, 40, 10, 10),
                            Spacing = 3,
                            Children =
                            {
                                new Label { TextColor = Colors.Black, Text = L10n.Localize("SelectDate") },
                                datePicker,
                                vehiclePicker,
                                parentProjectPicker,
                                projectPicker,
                                activityPicker,
                                new Label { TextColor = Colors.Black, Text = L10n.Localize("StartMileage") },
                                startEntry,
                                new Label { TextColor = Colors.Black, Text = L10n.Localize("EndMileage") },
                                endEntry,
                                new Label { TextColor = Colors.Black, Text = L10n.Localize("EnterComment") },
                                commentEntry,
                                buttonGrid
                            }
                        }
                    }
                }
            };

            // Applied after the whole tree exists, so every control built above receives the theme
            // colors.
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);
        }

        private async Task FillSubProjects(Guid parentProjectId)
        {
            projectPicker.ItemsSource = Decode(await new ProjectService().GetSubProjects(parentProjectId), p => p.Name = System.Net.WebUtility.HtmlDecode(p.Name));
        }

        private async Task FillActivities(Guid projectId)
        {
            activityPicker.ItemsSource = Decode(await new ActivityService().GetActivities(projectId.ToString()), a => a.Name = System.Net.WebUtility.HtmlDecode(a.Name));
        }

        /// <summary>
        /// A new entry starts where the chosen vehicle's odometer stands now.
        /// </summary>
        private async void VehiclePicker_SelectionChanged(object sender, EventArgs e)
        {
            // Only a new entry is prefilled, and not while filling; if GetMileage returns 12345.6,
            // the start field shows "12345.6".
            if (!filling && travelDistanceEntry == null && vehiclePicker.SelectedItem is Vehicle vehicle)
            {
                startEntry.Text = (await new TravelDistanceEntryService().GetMileage(vehicle.Id)).ToString();
            }
        }

        /// <summary>
        /// Each list is loaded before its item is selected, because SelectedItem can only match an
        /// item that is already in the list.
        /// </summary>
        private async Task PopulateUpdateFields()
        {
            // Set for the whole method, so the handlers skip the loads that are done explicitly
            // below.
            filling = true;
            // Yields null if the entry's vehicle is no longer in the list.
            vehiclePicker.SelectedItem = vehicles.FirstOrDefault(v => v.Id == travelDistanceEntry.VehicleId);

            // The parent is restored only when sub-projects are in use and the entry has one.
            if (parentProjectPicker.IsVisible && travelDistanceEntry.ParentProjectId != null)
            {
                parentProjectPicker.SelectedItem = (parentProjectPicker.ItemsSource as List<Project>)?.FirstOrDefault(p => p.Id == travelDistanceEntry.ParentProjectId);
                // Loaded here because the parent picker's handler is suppressed while filling.
                await FillSubProjects(travelDistanceEntry.ParentProjectId.Value);
            }

            // Matched in whichever list projectPicker now holds: the parent's sub-projects or all
            // projects.
            projectPicker.SelectedItem = (projectPicker.ItemsSource as List<Project>)?.FirstOrDefault(p => p.Id == travelDistanceEntry.ProjectId);
            // Loaded explicitly for the same reason, and before the activity is selected.
            await FillActivities(travelDistanceEntry.ProjectId);
            activityPicker.SelectedItem = (activityPicker.ItemsSource as List<Activity2>)?.FirstOrDefault(a => a.Id == travelDistanceEntry.ActivityId);

            datePicker.Date = travelDistanceEntry.Date;
            startEntry.Text = travelDistanceEntry.StartValue.ToString();
            endEntry.Text = travelDistanceEntry.EndValue.ToString();
            commentEntry.Text = travelDistanceEntry.Comment;
            // From here on user changes to the pickers load their dependent lists again.
            filling = false;
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Pops only when a modal is open.
            if (Shell.Current.Navigation.ModalStack.Any())
            {
                await Navigation.PopModalAsync();
            }
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            string errorText = await Validate();

            if (!string.IsNullOrEmpty(errorText))
            {
                await DisplayAlert(L10n.Localize("Error"), errorText, "OK");
                return;
            }

            // In edit mode the object passed to the constructor is updated in place; a new entry
            // gets a fresh Guid.
            var entry = travelDistanceEntry ?? new TravelDistanceEntry { Id = Guid.NewGuid() };
            // Validate has already stopped the save when no vehicle or project was chosen.
            entry.VehicleId = ((Vehicle)vehiclePicker.SelectedItem).Id;
            entry.ParentProjectId = (parentProjectPicker.SelectedItem as Project)?.Id;
            entry.ProjectId = ((Project)projectPicker.SelectedItem).Id;
            entry.ActivityId = (activityPicker.SelectedItem as Activity2)?.Id;
            // Only the date is kept; any time part is dropped.
            entry.Date = datePicker.Date.Value.Date;
            // Parses with the current culture, the same as the decimal.TryParse checks in
            // Validate.
            entry.StartValue = Convert.ToDecimal(startEntry.Text);
            entry.EndValue = Convert.ToDecimal(endEntry.Text);
            // A start of 1200.5 and an end of 1250 store an Amount of 49.5.
            entry.Amount = entry.EndValue - entry.StartValue;
            entry.Comment = commentEntry.Text;
            // Written by LoginManager.Login; it falls back to "" when the key is missing.
            entry.ApplicationUserId = Microsoft.Maui.Storage.Preferences.Default.Get("UserId", "");
            entry.Created = DateTime.Now;

            var service = new TravelDistanceEntryService();
            // A new entry is posted and an existing one is put.
            bool saved = travelDistanceEntry == null ? await service.PostTravelDistanceEntry(entry) : await service.PutTravelDistanceEntry(entry);

            // When saving fails the page stays open and no message is shown.
            if (saved)
            {
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await Navigation.PopModalAsync();
                }

                // Tells listeners through WeakReferenceMessenger that the entry page has closed
                // after a save.
                WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
            }
        }

        /// <summary>
        /// Returns an empty string when the input is valid, otherwise the localized messages
        /// joined together.
        /// </summary>
        private async Task<string> Validate()
        {
            StringBuilder sb = new StringBuilder();
            var org = await OrgCtx.GetAsync();
            var parentProject = parentProjectPicker.SelectedItem as Project;
            var project = projectPicker.SelectedItem as Project;

            if (vehiclePicker.SelectedItem == null)
            {
                sb.Append(L10n.Localize("ValidateSelectVehicle") + Environment.NewLine);
            }

            // With sub-projects enabled both a parent and a project are required. The activity is
            // checked only once the project check passes, and IsProjectActivityRequired is called
            // only when the organisation does not already require an activity.
            if (project == null || (org.SubprojectsEnabled && parentProject == null))
            {
                sb.Append(L10n.Localize("ValidateSelectProject") + Environment.NewLine);
            }
            else if (activityPicker.SelectedItem == null && (org.ActivityEntryRequired || await IsProjectActivityRequired(parentProject?.Id, project.Id)))
            {
                sb.Append(L10n.Localize("ValidateSelectActivity") + Environment.NewLine);
            }

            // The check fails when either value does not parse or the end is below the start;
            // equal values pass, giving a distance of zero.
            if (!decimal.TryParse(startEntry.Text, out decimal start) || !decimal.TryParse(endEntry.Text, out decimal end) || end < start)
            {
                sb.Append(L10n.Localize("ValidateMileage") + Environment.NewLine);
            }

            // The limit is 140 characters, and the message includes the actual length.
            if (!string.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140)
            {
                sb.Append(string.Format(L10n.Localize("ValidateComment"), commentEntry.Text.Length));
            }

            // An empty string means no check added a message.
            return sb.ToString();
        }
    }
}
