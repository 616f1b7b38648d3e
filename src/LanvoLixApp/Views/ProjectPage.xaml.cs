/*
 * Lets the user create a new project or edit an existing one. The list-item constructor copies the
 * item into a new Project2 and fills the controls from it, while the parameterless one leaves
 * Project null and sets default switch states. When the page appears, a user who is not logged in
 * is sent back to AppShell. Save checks that a name is given, copies the controls into Project and
 * posts it through ProjectService; on success it closes the modal and sends a PoppedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ProjectPage : LanvoLixBasePage
{
  /// <summary>
  /// Stays null in add mode until Save is pressed; in edit mode it holds a copy of the list item's
  /// fields.
  /// </summary>
  private Project2 Project;

  public ProjectPage(ProjectListItem project)
  {
    InitializeComponent();

    // Edits are written to this new Project2, so the ProjectListItem passed in is not changed by
    // this page.
    Project = new Project2()
    {
      Id = project.Id,
      Active = project.Active,
      DisplayInReports = project.DisplayInReports,
      Name = project.Name,
      OrganisationId = project.OrganisationId,
      Description = project.Description,
      IsActivityRequired = project.IsActivityRequired,
      IsTimeTrackingCodeRequired = project.IsTimeTrackingCodeRequired,
      CreatedByUserId = project.CreatedByUserId
    };
    LabelTitle.Text = L10n.Localize("UpdateProject");
    ProjectName.Text = Project.Name;
    ProjectDescription.Text = Project.Description;
    SwitchActive.IsToggled = Project.Active;
    SwitchDisplayInReports.IsToggled = Project.DisplayInReports;
    SwitchActivityRequired.IsToggled = Project.IsActivityRequired;
    SwitchTimeTrackingCodeRequired.IsToggled = Project.IsTimeTrackingCodeRequired;
    BindingContext = new ProjectViewModel();
  }

  public ProjectPage()
  {
    InitializeComponent();

    LabelTitle.Text = L10n.Localize("AddProject");
    // The time-tracking-code switch is not set here, so a new project starts with whatever state
    // the XAML gives it.
    SwitchActive.IsToggled = true;
    SwitchDisplayInReports.IsToggled = true;
    SwitchActivityRequired.IsToggled = false;
    BindingContext = new ProjectViewModel();
  }

  protected override async void OnAppearing()
  {
    base.OnAppearing();

    // If the check fails, the window's whole page is replaced with a new AppShell, which takes the
    // user off this page.
    var result = await LoginManager.IsLoggedInAsync();

    if (!result)
    {
      var currentWindow = Application.Current?.Windows.FirstOrDefault();
      if (currentWindow != null)
      {
        currentWindow.Page = new AppShell();
      }
    }
  }

  private async void ButtonSave_Clicked(object sender, EventArgs e)
  {
    if (ValidateInput())
    {
      // Project is null only when the page was opened through the parameterless constructor, so
      // here a new project gets a fresh id, the organisation id stored in preferences and the
      // current user as its creator; an edit keeps the creator.
      if (Project == null)
      {
        Project = new Project2();
        Project.Id = Guid.NewGuid();
        // Guid.Parse throws a FormatException unless the stored preference holds a valid GUID,
        // including when it falls back to the empty default.
        Project.OrganisationId = Guid.Parse(Preferences.Default.Get<string>("UserOrganisationId", ""));
        Project.CreatedByUserId = Preferences.Default.Get<string>("UserId", "");
      }

      Project.Name = ProjectName.Text;
      Project.Description = ProjectDescription.Text;
      Project.Active = SwitchActive.IsToggled;
      Project.DisplayInReports = SwitchDisplayInReports.IsToggled;
      Project.IsActivityRequired = SwitchActivityRequired.IsToggled;
      Project.IsTimeTrackingCodeRequired = SwitchTimeTrackingCodeRequired.IsToggled;

      // The same PostProject call is used for both adding and editing.
      var result = await SaveProject();
      if (result)
      {
        // The modal is popped only if one is on the stack.
        if (Shell.Current.Navigation.ModalStack.Any())
          await Shell.Current.Navigation.PopModalAsync();

        WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
      }
    }
  }

  private async Task<bool> SaveProject()
  {
    if (Project == null)
      return false;

    ProjectService projectService = new ProjectService();

    var result = await projectService.PostProject(Project);
    if (!result)
    {
      ValidationErrors.Text = L10n.Localize("ErrorSavingProject");
    }
    return result;
  }

  private bool ValidateInput()
  {
    bool result = true;

    // A name of only spaces passes, because only null or empty text is rejected.
    if (string.IsNullOrEmpty(ProjectName.Text))
    {
      ValidationErrors.Text = L10n.Localize("ValidateName");
      result = false;
    }

    return result;
  }

  private void ButtonCancel_Clicked(object sender, EventArgs e)
  {
    // Cancel discards all edits, because control values are copied into Project only when Save is
    // pressed.
    if (Shell.Current.Navigation.ModalStack.Any())
      Shell.Current.Navigation.PopModalAsync();
  }
}
