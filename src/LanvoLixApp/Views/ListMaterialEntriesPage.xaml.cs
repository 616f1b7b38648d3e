/*
 * Shows the user's material entries filtered by the chosen project and lets them add, edit or
 * delete entries through modal pages. When the organization has subprojects enabled, the
 * parent-project picker decides which subprojects fill the project picker. Otherwise the project
 * picker lists all projects and the parent picker is hidden. Picker changes store the chosen
 * project in the view model and reload the list, using the view model's selections as the service
 * filter. Picker selections are saved to fields before a modal page opens, so later OnAppearing
 * calls return early and leave the pickers as they are.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Security;
using LanvoLix.Services;
using LanvoLixApp;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.UserSettings;
using System.Collections.ObjectModel;
using System.Net;
namespace LanvoLixApp.Views;

public partial class ListMaterialEntriesPage : LanvoLixBasePage
{
    MaterialsPageViewModel ViewModel;
    /// <summary>
    /// Raw service results for the pickers; each item's Name is HTML-decoded in place before it is
    /// copied into the matching combobox collection.
    /// </summary>
    List<Project>? projects;
    List<Project>? parentProjects;
    ObservableCollection<Project>? projectComboboxItems;
    ObservableCollection<Project>? parentProjectComboboxItems;

    /// <summary>
    /// Remembered picker selections, set only just before a modal page is pushed; while they are
    /// set, SetupPageUI returns early and the pickers keep their state.
    /// </summary>
    Project? selectedParentProjectFilter;
    Project? selectedProjectFilter;

    public ListMaterialEntriesPage()
    {
        InitializeComponent();
        MaterialEntries.ItemTemplate = new DataTemplate(LoadDataTemplate);

        ViewModel = new();
        BindingContext = ViewModel;

        // Any PoppedMessage on the default messenger reloads the list with the current view-model
        // filters; the messenger holds this page only weakly.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) =>
        {
            await this.RefreshList();
        });

        // Handlers are attached after InitializeComponent because the pickers only exist once the
        // XAML has loaded.
        ProjectPicker.SelectionChanged += this.projectPicker_SelectedIndexChanged;
        ParentProjectPicker.SelectionChanged += this.ParentProjectPicker_SelectedIndexChangedAsync;
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        await this.SetupPageUI();
    }
    private async Task SetupPageUI()
    {
        // The organization setting picks one of two picker layouts, and it is read again on every
        // appearance.
        var org = await OrgCtx.GetAsync();
        if (org.SubprojectsEnabled)
        {
            // Both remembered selections must be set to skip the rebuild; if only the parent was
            // remembered, both lists are reloaded and the parent is restored.
            if (this.selectedParentProjectFilter != null && this.selectedProjectFilter != null)
                return;

            await this.FillParentProjectDropdownList();
            ProjectPicker.Placeholder = L10n.Localize("SelectSubProject");
            this.ParentProjectPicker.SelectedItem = selectedParentProjectFilter;

            // On a first visit no parent is selected, so the id is null and the subproject list is
            // left untouched until a parent is picked.
            await FillSubProjectsDropdownList(GetSelectedParentProjectId());
            this.ProjectPicker.SelectedItem = selectedProjectFilter;
        }
        else
        {
            if (this.selectedProjectFilter != null)
                return;
            ProjectPicker.Placeholder = L10n.Localize("SelectMaterialsProject");
            await this.FillProjectDropdownList();
            ParentProjectPicker.IsVisible = false;
            this.ProjectPicker.SelectedItem = selectedProjectFilter;

        }

        // Picker styling and filter mode are applied again on each appearance that gets this far,
        // so a changed FilterMode preference takes effect.
        ConfigureProjectPicker();
        ConfigureParentProjectPicker();

        configureMaterialEntriesList();

    }

    /// <summary>
    /// A null parent id leaves the picker's items and text as they were; otherwise the typed text
    /// is cleared and the items are replaced by that parent's subprojects.
    /// </summary>
    private async Task FillSubProjectsDropdownList(Guid? parentProjectId)
    {
        if (parentProjectId != null)
        {
            this.ProjectPicker.ClearLogicalChildren();
            this.ProjectPicker.Text = string.Empty;
            var projectService = new ProjectService();
            projects = await projectService.GetSubProjects(parentProjectId.Value);

            foreach (var item in projects)
            {
                item.Name = WebUtility.HtmlDecode(item.Name);
            }

            projectComboboxItems = new ObservableCollection<Project>();

            foreach (var item in projects)
            {
                projectComboboxItems.Add(item);
            }

            if (projectComboboxItems != null)
            {
                this.ProjectPicker.ItemsSource = projectComboboxItems;
                this.ProjectPicker.DisplayMemberPath = "Name";
            }
        }


    }

    /// <summary>
    /// Returns null when nothing is selected in the parent picker, which tells
    /// FillSubProjectsDropdownList to do nothing.
    /// </summary>
    private Guid? GetSelectedParentProjectId()
    {

        if (ParentProjectPicker.SelectedItem == null)
        {
            return null;
        }

        var selectedProject = ParentProjectPicker.SelectedItem as Project;
        return selectedProject.Id;
    }

    private void ConfigureParentProjectPicker()
    {
        ParentProjectPicker.Placeholder = L10n.Localize("SelectProject") ?? string.Empty;

        // Typing and filtering in the picker are both turned on only when FilterEnabled reports
        // the FilterMode preference as enabled.
        ParentProjectPicker.IsEditable = FilterEnabled();
        ParentProjectPicker.IsFilteringEnabled = FilterEnabled();

        ParentProjectPicker.VerticalOptions = LayoutOptions.Fill;
        ParentProjectPicker.TextColor = Colors.Black;
        ParentProjectPicker.DropDownItemTextColor = Colors.Black;
        // Contains mode lets typed text match anywhere in a project name, not just at its start.
        ParentProjectPicker.TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.Contains;
    }
    private void ConfigureProjectPicker()
    {
        ProjectPicker.VerticalOptions = LayoutOptions.Fill;
        ProjectPicker.TextColor = Colors.Black;
        ProjectPicker.DropDownItemTextColor = Colors.Black;
        ProjectPicker.TextSearchMode = Syncfusion.Maui.Inputs.ComboBoxTextSearchMode.Contains;

        ProjectPicker.IsEditable = FilterEnabled();
        ProjectPicker.IsFilteringEnabled = FilterEnabled();

    }

    /// <summary>
    /// Loads every parent project, decodes HTML entities in the names and makes the decoded list
    /// the parent picker's items.
    /// </summary>
    private async Task FillParentProjectDropdownList()
    {
        var projectService = new ProjectService();
        parentProjects = await projectService.GetParentProjects();

        foreach (var item in parentProjects)
        {
            item.Name = WebUtility.HtmlDecode(item.Name);
        }

        parentProjectComboboxItems = new ObservableCollection<Project>();

        foreach (var item in parentProjects)
        {
            parentProjectComboboxItems.Add(item);
        }
        this.ParentProjectPicker.ClearLogicalChildren();
        if (parentProjectComboboxItems != null)
        {
            this.ParentProjectPicker.ItemsSource = parentProjectComboboxItems;
            this.ParentProjectPicker.DisplayMemberPath = "Name";
        }


    }
    private async Task FillProjectDropdownList()
    {
        this.ProjectPicker.ClearLogicalChildren();
        var projectService = new ProjectService();
        projects = await projectService.GetProjects();

        foreach (var item in projects)
        {
            item.Name = WebUtility.HtmlDecode(item.Name);
        }

        projectComboboxItems = new ObservableCollection<Project>();

        foreach (var item in projects)
        {
            projectComboboxItems.Add(item);
        }

        if (projectComboboxItems != null)
        {
            this.ProjectPicker.ItemsSource = projectComboboxItems;
            this.ProjectPicker.DisplayMemberPath = "Name";
        }

    }

    /// <summary>
    /// Admins may edit any entry; anyone else only entries whose ApplicationUserId equals the
    /// stored UserId preference. If that preference is missing, the empty default matches only
    /// entries with an empty user id.
    /// </summary>
    private bool IsAllowedToEdit(MaterialsEntry selectedMaterialsEntry)
    {
        // The account lookup is awaited synchronously through Result.
        var account = SecureStorageAccountStore.GetAccountAsync().Result;

        if (account.Role == "Admin")
            return true;

        var currentUserId = Preferences.Default.Get("UserId", "");

        if (selectedMaterialsEntry.ApplicationUserId == currentUserId)
            return true;

        return false;
    }

    void configureMaterialEntriesList()
    {
        // Binds the list's selected row to the view model's SelectedMaterialsEntry.
        MaterialEntries.SetBinding(CollectionView.SelectedItemProperty, "SelectedMaterialsEntry");
    }
    /// <summary>
    /// Missing selections are sent as Guid.Empty text ("00000000-0000-0000-0000-000000000000"), so
    /// the service always gets three strings. Selection is cleared after each reload so no entry
    /// stays selected from an earlier list.
    /// </summary>
    async Task RefreshList()
    {
        var service = new MaterialsEntryService();

        var currentUserId = Preferences.Default.Get("UserId", "");
        string currentProjectId = (ViewModel.SelectedProject == null) ? Guid.Empty.ToString() : ViewModel.SelectedProject.Id.ToString();
        string currentParentProjectId = (ViewModel.SelectedParentProject == null) ? Guid.Empty.ToString() : ViewModel.SelectedParentProject.Id.ToString();

        var entries = await service.GetMaterialEntries(currentUserId, currentProjectId, currentParentProjectId);
        this.MaterialEntries.ItemsSource = entries;
        this.MaterialEntries.SelectedItem = null;
    }
    /// <summary>
    /// Adding needs a project in the view model. Picker selections are copied to the remembered
    /// fields only when present, so older remembered values are kept otherwise.
    /// </summary>
    private async void AddMaterialEntry_Clicked(object? sender, EventArgs e)
    {
        if (ViewModel.SelectedProject != null)
        {
            var selParentProj = this.ParentProjectPicker.SelectedItem as Project;
            if (selParentProj != null)
            {
                this.selectedParentProjectFilter = selParentProj;
            }

            var selProject = this.ProjectPicker.SelectedItem as Project;
            if (selProject != null)
            {
                this.selectedProjectFilter = selProject;
            }

            await Navigation.PushModalAsync(new LanvoLixNavigationPage(new MaterialEntryPage(ViewModel.SelectedProject, ViewModel.SelectedParentProject)));
        }
        else
        {
            await DisplayAlert(L10n.Localize("Add"), L10n.Localize("MustSelectProject"), "OK");
        }
    }
    private async void ModifyMaterialEntry_Clicked(object? sender, EventArgs e)
    {
        await this.EditMaterialEntry();
    }
    /// <summary>
    /// The list reloads after every delete attempt, including a cancelled confirmation or no
    /// selection.
    /// </summary>
    async private void DeleteMaterialEntry_Clicked(object? sender, EventArgs e)
    {
        await this.RemoveMaterialEntry();
        await this.RefreshList();
    }

    /// <summary>
    /// Edit needs a selected entry and permission from IsAllowedToEdit, and each failure shows its
    /// own alert. On success the filters are remembered as in Add, and the entry opens with the
    /// current project context.
    /// </summary>
    async private Task EditMaterialEntry()
    {

        if (MaterialEntries.SelectedItem != null)
        {
            var materialsEntry = (MaterialsEntry)MaterialEntries.SelectedItem;

            if (IsAllowedToEdit(materialsEntry))
            {
                var selParentProj = this.ParentProjectPicker.SelectedItem as Project;
                if (selParentProj != null)
                {
                    this.selectedParentProjectFilter = selParentProj;
                }

                var selProject = this.ProjectPicker.SelectedItem as Project;
                if (selProject != null)
                {
                    this.selectedProjectFilter = selProject;
                }

                await Navigation.PushModalAsync(new LanvoLixNavigationPage(new MaterialEntryPage(materialsEntry, ViewModel.SelectedProject, ViewModel.SelectedParentProject)));
            }
            else
            {
                await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustBeAdminToUpdateMaterialEntry"), "OK");
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("Update"), L10n.Localize("MustSelectMaterialEntry"), "OK");
        }
    }

    async private Task RemoveMaterialEntry()
    {
        if (MaterialEntries.SelectedItem != null)
        {
            var entry = (MaterialsEntry)MaterialEntries.SelectedItem;

            // The two-button DisplayAlert returns true only when the localized Yes is chosen, so
            // No or dismissal skips the delete.
            if (await DisplayAlert(L10n.Localize("DeleteMaterialsEntry"), L10n.Localize("DeleteMaterialsEntryConfirmation"), L10n.Localize("Yes"), L10n.Localize("No")))
            {
                var service = new MaterialsEntryService();
                await service.DeleteMaterialsEntry(entry.Id);
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("DeleteMaterialsEntry"), L10n.Localize("MustSelectMaterialEntry"), "OK");
        }
    }

    /// <summary>
    /// A cleared picker yields null, which leaves the view model's project unchanged, but the list
    /// still reloads.
    /// </summary>
    async void projectPicker_SelectedIndexChanged(object? sender, EventArgs e)
    {
        var pickedProject = this.ProjectPicker.SelectedItem as Project;
        if (pickedProject != null)
        {
            ViewModel.SelectedProject = pickedProject;
        }
        await RefreshList();
    }


    /// <summary>
    /// The list is reloaded first, and the view model's parent is set afterwards. The project
    /// picker is then refilled for the newly selected parent.
    /// </summary>
    async void ParentProjectPicker_SelectedIndexChangedAsync(object? sender, EventArgs e)
    {
        var pickedProject = this.ParentProjectPicker.SelectedItem as Project;

        await RefreshList();

        var selectedParentProjectId = GetSelectedParentProjectId();
        ViewModel.SelectedParentProject = pickedProject;

        await FillSubProjectsDropdownList(selectedParentProjectId);

        // Looks up the remembered project by Id in the new subproject list. For example, if
        // remembered project X is a child of the new parent, X is selected again. Otherwise the
        // remembered project is dropped, so the next OnAppearing rebuilds the pickers.
        var matchedSelectedProject = projectComboboxItems.Where(c => c.Id == this.selectedProjectFilter?.Id).FirstOrDefault();
        if (matchedSelectedProject != null)
        {
            this.ProjectPicker.SelectedItem = this.selectedProjectFilter;
        }
        else
        {
            this.selectedProjectFilter = null;
        }
    }

    /// <summary>
    /// Returns true only when the FilterMode preference exists and equals the text of
    /// FilterModes.FilterEnabled; a missing or other value gives false.
    /// </summary>
    bool FilterEnabled()
    {
        if (Preferences.Default.ContainsKey("FilterMode", null) && Preferences.Default.Get("FilterMode", "") == nameof(FilterModes.FilterEnabled))
        {
            return true;
        }

        return false;
    }

}
