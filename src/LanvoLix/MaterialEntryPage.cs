/*
 * Shows a form for creating a material entry for a project, or for editing an existing one. Each
 * time the page appears it checks the login, loads the organisation settings, loads activities and
 * materials from their services and rebuilds the controls. When an existing entry was passed in,
 * it then fills those controls from it. Saving validates the input against the organisation
 * settings, then either posts a new entry or puts the modified one, closes the modal and
 * broadcasts a PoppedMessage. The material combobox holds only names, and GetSelectedMaterial maps
 * the chosen name back to an id through the materials list, so that list and the combobox items
 * must be kept in step.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.Text;

namespace LanvoLix
{
    /// <summary>
    /// Built entirely in code; every control field below stays null until SetupPageUI runs from
    /// OnAppearing.
    /// </summary>
    public class MaterialEntryPage : LanvoLixApp.UIComponents.LanvoLixBasePage
    {
        /// <summary>
        /// Carries the project, the parent project, the activity list and the selected activity. A
        /// non-null MaterialEntry switches both OnAppearing and SaveMaterialsEntry into edit mode.
        /// </summary>
        LanvoLixApp.Model.MaterialsEntryPageViewModel viewModel;

        DatePicker datePicker;
        Syncfusion.Maui.Inputs.SfComboBox materialPicker;
        Picker activityPicker;
        Entry amountEntry, costsEntry, commentEntry;
        Button saveButton, cancelButton;
        Grid buttonGrid = null;
        /// <summary>
        /// Holds the decoded material records behind the combobox names; GetSelectedMaterial
        /// searches it by name, so any material shown in the combobox must also be in this list.
        /// </summary>
        List<LanvoLixApp.Model.MaterialUnit> materials; 

        /// <summary>
        /// Decoded material names in the same order as materials; the combobox receives a ToList
        /// copy, so later changes here only show after ItemsSource is assigned again.
        /// </summary>
        ObservableCollection<string> materialComboboxItems;
        
        // Constructor for new entry
        public MaterialEntryPage(LanvoLix.Services.Project project, LanvoLix.Services.Project parentProject)
        {
            // Sets the theme on the whole application, not only on this page.
            Application.Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;
            viewModel = new LanvoLixApp.Model.MaterialsEntryPageViewModel();
            // MaterialEntry is left null here, so Save takes the new-entry path and posts.
            viewModel.SelectedProject = project;
            viewModel.SelectedParentProject = parentProject;
            
        }

        // Constructor for existing materials entry
        public MaterialEntryPage(LanvoLixApp.Model.MaterialsEntry materialsEntry, LanvoLix.Services.Project project, LanvoLix.Services.Project parentProject)
        {
            Application.Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;
            viewModel = new LanvoLixApp.Model.MaterialsEntryPageViewModel();
            viewModel.SelectedProject = project;
            viewModel.SelectedParentProject = parentProject;
            // With MaterialEntry set, OnAppearing fills the controls from it and Save sends it
            // back with a put.
            viewModel.MaterialEntry = materialsEntry;
        }
        /// <summary>
        /// Runs on every appearance, so Content is rebuilt and lists are reloaded each time;
        /// SetupPageUI must finish before InitializeMaterialEntryUI, which relies on the controls
        /// and lists it creates.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

          // When the user is not logged in, the window's root page is replaced by AppShell unless
          // it already is one; the method then carries on loading this page.
          if(await LoginManager.IsLoggedInAsync() == false)
          { 
               var application = Application.Current;
               var window = application?.Windows.FirstOrDefault();
               if (window?.Page is not AppShell)
               {
                   window.Page = new AppShell();
               }
          }

            // These organisation settings decide which controls are shown; Save fetches them again
            // for validation.
            var org = await OrgCtx.GetAsync();
            await SetupPageUI(org);

            //if editing existing materials entry
            if (viewModel.MaterialEntry != null) 
            {
                await InitializeMaterialEntryUI();
            }
        }

        /// <summary>
        /// Initializes the materials entry ui with values from the view model.
        /// </summary>
        /// <returns></returns>
        private async Task InitializeMaterialEntryUI()
        {
            // The entry's material is fetched by its own id, so it is available even when it is
            // missing from the active list.
            LanvoLixApp.Model.MaterialUnit retrievedMaterial = await new MaterialUnitHours.Services.MaterialUnitService().GetMaterialUnit(viewModel.MaterialEntry.MaterialUnitId);
            // Decoded the same way as the list names so the string set as SelectedItem below
            // matches a combobox item.
            retrievedMaterial.Name = System.Net.WebUtility.HtmlDecode(retrievedMaterial.Name);
            if (retrievedMaterial.Active == false)
            {
                // An inactive material is not in the list filled by FillMaterialList, so it and its
                // name are appended here; without them the existing entry's material could not be
                // shown as selected or saved again.
                materialComboboxItems.Add(retrievedMaterial.Name);
                // Added to both collections so GetSelectedMaterial can map the name back to this
                // material's id when the entry is saved again.
                materials.Add(retrievedMaterial);
                if (materialPicker != null)
                {
                    materialPicker.ItemsSource = materialComboboxItems.ToList();
                }
            }

            // Matches on Id; an entry whose ActivityId is null matches nothing, not even the None
            // item (Guid.Empty), so the picker is left without a selection.
            if (viewModel?.Activities != null && viewModel.Activities.Any())
            {
                // Picker.SelectedItem binds two-way by default, so this also updates
                // viewModel.SelectedActivity, which Save reads.
                activityPicker.SelectedItem = viewModel.Activities.Where(a => a.Id == viewModel.MaterialEntry.ActivityId).FirstOrDefault();
            }

            // Selection is by name; if two materials share a name, GetSelectedMaterial later
            // resolves to the first one in the list.
            materialPicker.SelectedItem = retrievedMaterial.Name;
            

            // The cast requires the stored entry to have a Date.
            datePicker.Date = (DateTime)viewModel.MaterialEntry.Date;
            commentEntry.Text = viewModel.MaterialEntry.Description;
            // ToString uses the current culture, the same culture Convert.ToDecimal uses when the
            // text is saved again.
            amountEntry.Text = viewModel.MaterialEntry.Amount.ToString();
            costsEntry.Text = viewModel.MaterialEntry.Costs.ToString();
        }
        /// <summary>
        /// Loads the activities of the project and applies the organization settings to them.
        /// </summary>
        /// <returns></returns>
        /// <param name="org"></param>
        /// <param name="projectId"></param>
        private async Task GetActivities(LanvoLixApp.Model.Organisation org, Guid projectId)
        {
            // Replaces the whole list on every call, so a None item inserted on an earlier
            // appearance does not pile up.
            viewModel.Activities
                                  = await new LanvoLix.Services.ActivityService().GetActivities3(projectId.ToString());

            foreach (var activity in viewModel.Activities)
            {
                activity.Name = System.Net.WebUtility.HtmlDecode(activity.Name);
            }
            // Must run after the list is assigned and decoded, because it inserts into this list
            // and may select its first item.
            applyOrgSettingToActivityList(org);
        }

        /// <summary>
        /// Applies organization settings to the activity list.
        /// </summary>
        /// <param name="org"></param>
        private void applyOrgSettingToActivityList(LanvoLixApp.Model.Organisation org)
        {
            // Cases traced for activities [A, B]: with neither DisplayFirstActivityAsDefault nor
            // ActivityEntryRequired set, the list becomes [None, A, B] with nothing selected. With
            // DisplayFirst and LinkMaterialEntriesToActivity set and entry not required, it
            // becomes [A, B, None] with A selected. With entry required and DisplayFirst off, it
            // stays [A, B] with nothing selected.
            string noneText = L10n.Localize("None");
            //if organization does not display first activity as default and activity entry is not required, add "None" option
            if (org.DisplayFirstActivityAsDefault == false && org.ActivityEntryRequired == false)
            {
                viewModel.Activities.Insert(0, new LanvoLix.Models.Activity2 { Id = Guid.Empty, Name = noneText });
                // Returning here skips the append below, so None is never added twice.
                return;
            }
            //if organization displays first activity as default, set first activity as default
            else if (org.DisplayFirstActivityAsDefault == true && org.LinkMaterialEntriesToActivity)
            {
                // Runs before any None item is appended at the end, so the first real activity is
                // selected; on an empty list the selection becomes null.
                viewModel.SelectedActivity = viewModel.Activities.FirstOrDefault();
            }

            // Add "None" option if activity entry is not required
            if (org.ActivityEntryRequired == false)
            {
                viewModel.Activities.Add(new LanvoLix.Models.Activity2 { Id = Guid.Empty, Name = noneText });
            }
        }

        /// <summary>
        /// Order matters: the activities must be loaded before the activity picker binds to them,
        /// and the material combobox must exist before FillMaterialList assigns its ItemsSource.
        /// </summary>
        private async Task SetupPageUI(LanvoLixApp.Model.Organisation org)
        {
            await GetActivities(org, viewModel.SelectedProject.Id);

            // Material Picker
            materialPicker = new Syncfusion.Maui.Inputs.SfComboBox
            {
                Placeholder = L10n.Localize("SelectMaterial") ?? string.Empty,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>(),
                IsFilteringEnabled = FilterEnabled(),
                IsEditable = FilterEnabled(),
                TextColor = Colors.Black,
                DropDownItemTextColor = Colors.Black,
                TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.Contains
            };

            // Also replaces materials and materialComboboxItems, undoing any inactive material
            // appended during an earlier appearance.
            await FillMaterialList();


            //Activity picker
            activityPicker = new Picker { Title = L10n.Localize("SelectActivity") };
            activityPicker.VerticalOptions = LayoutOptions.Center;
            activityPicker.BindingContext = viewModel;
            // Bound to the view model by property name, so the picker shows whatever list
            // GetActivities assigned, including the None item.
            activityPicker.SetBinding(Picker.ItemsSourceProperty, "Activities");
            activityPicker.ItemDisplayBinding = new Binding("Name");
            activityPicker.SetBinding(Picker.SelectedItemProperty, "SelectedActivity");
            // When it is hidden, Validate never asks for an activity, because its check also
            // depends on LinkMaterialEntriesToActivity.
            activityPicker.IsVisible = org.LinkMaterialEntriesToActivity;


            // Date Picker
            datePicker = new DatePicker() { Format = "D" };


            // Amount Entry
            amountEntry = new Entry
            {
                TextColor = Colors.Black,
                Keyboard = Keyboard.Numeric
            };
            // The attached behavior is configured with a maximum of two decimal places.
            amountEntry.Behaviors.Add(new LanvoLixApp.Utilities.LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });

            // Costs Entry
            costsEntry = new Entry
            {
                TextColor = Colors.Black,
                Keyboard = Keyboard.Numeric
            };
            // costsEntry is created even when it is never shown, and SaveMaterialsEntry's null
            // check on it depends on that.
            costsEntry.Behaviors.Add(new LanvoLixApp.Utilities.LimitNumericDecimalPlacesBehavior { MaxNumberOfDecimalPlaces = 2 });

            // Comment Entry
            commentEntry = new Entry
            {
                TextColor = Colors.Black
            };

            var stackLayout = new StackLayout
            {
                Spacing = 3,
                Children = {
                   new Label {TextColor = Colors.Black,
                              HorizontalTextAlignment = TextAlignment.Start,
                              Text =viewModel.SelectedProject.Name,
                              FontSize = 20},
                    new Label {TextColor = Colors.Black,
                               HorizontalTextAlignment = TextAlignment.Start,
                               Text = L10n.Localize("SelectDate")
                               },
                    datePicker,
                    activityPicker,
                    materialPicker,
                    new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterAmount"), TextColor = Colors.Black },
                    amountEntry
                    
                }
            };

            // The costs controls are shown only when the organisation records costs per entry,
            // which is the same flag that Validate and the save methods check.
            if (org.SpecifyCostsPerMaterialEntry)
            {
                stackLayout.Children.Add(new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterCosts"), TextColor = Colors.Black });
                stackLayout.Children.Add(costsEntry);
            }

            stackLayout.Children.Add(new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterComment"), TextColor = Colors.Black });
            stackLayout.Children.Add(commentEntry);                                      
            

            // Theme colours are applied here and again to the whole Content once it is assembled.
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(stackLayout);


            // buttons grid
            saveButton = new Button { Text = L10n.Localize("SaveButton") };
            saveButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            cancelButton = new Button { Text = L10n.Localize("CancelButton")};
            cancelButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
            buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                ColumnSpacing = 10,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            // Cancel sits in the left column and Save in the right; both star columns are 50, so
            // they split the width equally.
            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            // The handlers are attached to the buttons just created, so each rebuild wires up
            // fresh buttons.
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            // Content
            Content =  new ScrollView 
            {
                Content = new StackLayout {
                    Padding = 0,
                    Children = {
                        new LanvoLixApp.UIComponents.PageTitleModal
                        {
                            HorizontalOptions = LayoutOptions.Fill
                        },                                             
                        new StackLayout
                        {
                            BackgroundColor = Colors.White,
                            Padding = new Thickness(10,40,10,10),
                            VerticalOptions = LayoutOptions.Start,
                            Children = {
                               stackLayout,
                               buttonGrid
                            }
                        }
                        }
                }
            };
            
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);
        }

        #region Page and Button Functions

        /// <summary>
        /// Populates the material picker with available materials.
        /// </summary>
        /// <returns></returns>
        private async Task FillMaterialList()
        {
            // The list is replaced on every call; names are decoded in place on the records, so
            // the strings shown and the strings matched in GetSelectedMaterial are the same.
            materials = await new MaterialUnitHours.Services.MaterialUnitService().GetMaterialUnits();

            foreach (var material in materials)
            {
                material.Name = System.Net.WebUtility.HtmlDecode(material.Name);
            }

            materialComboboxItems = new ObservableCollection<string>();
            // Check if the collections are initialized before converting
            if (materials != null)
            {
                foreach (var material in materials)
                {
                    // A material without a name appears as an empty item.
                    string materialName = material.Name ?? string.Empty;
                    materialComboboxItems.Add(materialName);
                }
            }
            // Set the ItemsSource to trigger the UI update
            if (materialPicker != null)
            {
                // A fresh copy is assigned so the combobox picks up the new items.
                materialPicker.ClearLogicalChildren();
                materialPicker.ItemsSource = materialComboboxItems.ToList();
            }
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {

            // Pops only when the shell's modal stack holds a page; otherwise the click does
            // nothing.
            if (Shell.Current.Navigation.ModalStack.Any())
            {
                Navigation.PopModalAsync(); // Close the modal
            }
        }

        /// <summary>
        /// An async void event handler; the work is in Save so it can be awaited.
        /// </summary>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            await Save();
        }

        /// <summary>
        /// Saves a new materials entry or updates an existing one
        /// </summary>
        private async Task Save()
        {
            if (viewModel != null)
            {
                var org = await OrgCtx.GetAsync();
                // An empty string means every check passed; otherwise all messages are shown
                // together in one alert.
                string errs = await Validate(org, amountEntry?.Text, costsEntry?.Text, viewModel.SelectedProject, viewModel.SelectedMaterial,viewModel.SelectedActivity);
                if (errs == string.Empty)
                {
                    await SaveMaterialsEntry(org);
                }
                else
                {
                    await DisplayAlert(L10n.Localize("Error"),
                                       errs,
                                       "OK");
                }
            }
        }

        /// <summary>
        /// Saves or updates the materials entry via the REST service.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SaveMaterialsEntry(LanvoLixApp.Model.Organisation org)
        {
            // Stays false when nothing was sent or the service reports failure; the page then
            // stays open and no message is sent.
            bool entrySaved = false; 
            if (viewModel != null)
            {
                if (viewModel.MaterialEntry == null)
                {
                    // Without a selected material or the controls, nothing is posted and false is
                    // returned without an alert.
                    if (amountEntry != null && costsEntry != null
                        && viewModel.SelectedProject != null && materialPicker.SelectedItem != null)
                    {
                        var materialsEntry = CreateMaterialsEntry(org,
                                                                  amountEntry.Text,
                                                                  costsEntry.Text,
                                                                  commentEntry?.Text,
                                                                  viewModel.SelectedParentProject?.Id,
                                                                  viewModel.SelectedProject.Id,
                                                                  viewModel.SelectedActivity?.Id
                                                                 );
                        entrySaved = await new LanvoLix.Services.MaterialsEntryService().PostMaterialsEntry(materialsEntry);
                    }
                }
                else
                {
                    // The edit path starts from viewModel.MaterialEntry and overwrites its fields
                    // from the controls before the put.
                    LanvoLixApp.Model.MaterialsEntry materialsEntry = UpdateModifiedMaterialsEntry(org);
                    entrySaved = await new LanvoLix.Services.MaterialsEntryService().PutMaterialsEntry(materialsEntry);
                }
                
                if(entrySaved)
                {
                    // The modal is closed first, then PoppedMessage is sent through the
                    // weak-reference messenger so any registered recipients can react.
                    if (Shell.Current.Navigation.ModalStack.Any())
                    {
                        await Navigation.PopModalAsync(); // Close the modal
                    }

                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send<LanvoLix.MAUI.App.Services.Messages.PoppedMessage>
                            (new LanvoLix.MAUI.App.Services.Messages.PoppedMessage(false));
                }
            }

            return entrySaved;
        }

        /// <summary>
        /// Updates the existing materials entry with values from the UI.
        /// </summary>
        /// <param name="org"></param>
        /// <returns></returns>
        private LanvoLixApp.Model.MaterialsEntry UpdateModifiedMaterialsEntry(LanvoLixApp.Model.Organisation org)
        {
            // Starts from the loaded entry, so fields the form does not set, such as ProjectId,
            // keep their stored values.
            LanvoLixApp.Model.MaterialsEntry materialsEntry = viewModel.MaterialEntry;
            materialsEntry.MaterialUnitId = GetSelectedMaterial();
            // The time part is dropped, so only the calendar day is stored.
            materialsEntry.Date = datePicker.Date.Value.Date;
            materialsEntry.Amount = Convert.ToDecimal(amountEntry.Text);

            // When costs are disabled, an edited entry keeps its stored costs, whereas a new entry
            // gets 0.
            if (org.SpecifyCostsPerMaterialEntry) // only update costs if enabled
            { 
                materialsEntry.Costs = Convert.ToDecimal(costsEntry.Text); 
            } 

            // Choosing the None item (Guid.Empty) clears the activity to null.
            if (viewModel.SelectedActivity != null && viewModel.SelectedActivity.Id != Guid.Empty)
            {
                materialsEntry.ActivityId = viewModel.SelectedActivity.Id;
            }
            else
            {
                materialsEntry.ActivityId = null;
            }
            materialsEntry.FromRestService = true;
            materialsEntry.Description = commentEntry.Text;
            // Falls back to an empty string when no UserId preference has been stored.
            materialsEntry.ApplicationUserId = Preferences.Default.Get("UserId", "", null);
            // Set to the current time even when an existing entry is edited.
            materialsEntry.EntryCreated = DateTime.Now;
            return materialsEntry;
            
        }

        /// <summary>
        /// Creates a new materials entry with values from the UI.
        /// </summary>
        /// <param name="amountText"></param>
        /// <param name="costsText"></param>
        /// <param name="commentText"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>        
        private LanvoLixApp.Model.MaterialsEntry CreateMaterialsEntry(LanvoLixApp.Model.Organisation org, string? amountText,
                                            string?  costsText, string?  commentText,
                                            Guid? parentProjectId, Guid projectId,
                                            Guid? activityId)
        {
            // With a null organisation, costs are treated as disabled and stored as 0.
            bool requiresCosts = org != null ? org.SpecifyCostsPerMaterialEntry : false;
         
            return  new LanvoLixApp.Model.MaterialsEntry
            {
                Id = Guid.NewGuid(),
                Date = datePicker.Date.Value.Date,
                MaterialUnitId = GetSelectedMaterial(),
                ParentProjectId = parentProjectId,
                ProjectId = projectId,
                ActivityId = activityId == Guid.Empty ? null : activityId, 
                Amount = Convert.ToDecimal(amountText),
                Costs = requiresCosts ? Convert.ToDecimal(costsText) : 0,
                Description = commentText,
                ApplicationUserId = Preferences.Default.Get("UserId", "", null),
                EntryCreated = DateTime.Now,
                FromRestService = true
            };
        }

        /// <summary>
        /// Validates user input.
        /// Ensures all required fields are filled and correct.
        /// </summary>
        /// <returns>Returns validation error message, if errors occur, else returns an empty string</returns>
        /// 
        private async Task<string> Validate(LanvoLixApp.Model.Organisation org, string? amountText, string? costsText, 
                                      LanvoLix.Services.Project project, LanvoLixApp.Model.MaterialUnit material,
          LanvoLix.Models.Activity2 activity)
             {
            // Collects every failed check, each followed by a newline, so the user sees all
            // problems at once.
            StringBuilder errors = new StringBuilder();
           
            // Empty text and text that does not parse as a decimal both produce the same message.
            if (String.IsNullOrEmpty(amountText))
            {
                errors.Append(L10n.Localize("ValidateAmount") + Environment.NewLine);               
            }
            else if (!String.IsNullOrEmpty(amountText) && !decimal.TryParse(amountText, out decimal amountValue))
            {
                errors.Append(L10n.Localize("ValidateAmount") + Environment.NewLine);
            }
            // Costs are checked only when the organisation records them, matching whether the
            // costs field is shown.
            if(org.SpecifyCostsPerMaterialEntry)
            { 
              if (String.IsNullOrEmpty(costsText))
              {
                errors.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);                
              }
              else if(!String.IsNullOrEmpty(costsText) && !decimal.TryParse(costsText, out decimal costsValue))
              {
                 errors.Append(L10n.Localize("ValidateCosts") + Environment.NewLine);
              }
            } 
            if (project == null)
            {
                errors.Append(L10n.Localize("ValidateSelectProject") + Environment.NewLine);
            }
            // Checks the combobox itself; GetSelectedMaterial relies on this selection when it
            // builds the id.
            if(materialPicker.SelectedItem == null)
            {
                errors.Append(L10n.Localize("ValidateSelectMaterial") + Environment.NewLine);
            }
            
            // Validate activity selection if activity entry is required
            bool activityValidationEnabled = org.LinkMaterialEntriesToActivity;
            // An activity is required only when entries are linked to activities and either the
            // project, as reported by IsProjectActivityRequired, or the organisation requires one.
            // With linking off, nothing is checked even when ActivityEntryRequired is set.
            if (activityValidationEnabled)
            {
                // check project-specific activity requirement first, then fall back to organization setting
                activityValidationEnabled = await IsProjectActivityRequired(null, project.Id) || org.ActivityEntryRequired;
            }
            
            if (activityValidationEnabled)
            {
                // The None item carries Guid.Empty, so picking it counts as having no activity.
                if (activity == null || activity.Id == Guid.Empty)
                {
                    errors.Append(L10n.Localize("ValidateSelectActivity") + Environment.NewLine);
                }
            }
            
            // Comments are limited to 140 characters; a 152-character comment formats
            // ValidateComment with 152.
            if (!String.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140) // max length is 140      
            {
                errors.Append(String.Format(L10n.Localize("ValidateComment"),commentEntry.Text.Length));
            }

            return errors.ToString();
        }

        /// <summary>
        /// Gets the selected material ID from the material picker.
        /// </summary>
        /// <returns></returns>
        private Guid GetSelectedMaterial()
        {
            // SelectedIndex -1 means nothing is chosen, which gives Guid.Empty.
            if (materialPicker.SelectedIndex == -1)
            {
                return Guid.Empty;
            }

            string? materialName = materialPicker.SelectedItem as string;
            Guid id = Guid.Empty;
            if (materials != null)
            {
                // Takes the first material whose decoded name equals the selected text; when no
                // name matches, the result stays Guid.Empty.
                var selectedMaterial = materials.FirstOrDefault(p => p.Name == materialName);
                if (selectedMaterial != null)
                {
                    id = selectedMaterial.Id;                    
                }
            }

            return id;
        }

        #endregion

        #region Public Methods

        // Expose the selected date from the DatePicker in a public property
        public DateTime SelectedDate => datePicker.Date.Value;
        #endregion

        /// <summary>
        /// True only when the FilterMode preference holds exactly "FilterEnabled"; the result turns
        /// on both filtering and free typing in the material combobox.
        /// </summary>
        bool FilterEnabled()
        {
            if (Preferences.Default.ContainsKey("FilterMode")
                    && Preferences.Default.Get("FilterMode", "", null) == "FilterEnabled")
                return true;
            return false;
        }


    }
}
