/*
 * A MAUI page for editing an existing activity or adding one to a project. The list-item
 * constructor copies the item into an Activity2 and fills the controls; the project-id constructor
 * leaves Activity null and turns both switches on. Saving checks the name, creates the Activity2
 * with a fresh Id if none exists, copies the control values in, posts it through ActivityService
 * and closes the modal only on success. On appearing, a logged-out user gets the window's page
 * replaced by AppShell.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Platform;
using LanvoLix;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ActivityPage : LanvoLixBasePage
{
    /// <summary>
    /// Null when opened for a new activity; ButtonSave_Clicked uses that null to decide to create
    /// one.
    /// </summary>
    Activity2 Activity;

    /// <summary>
    /// Set only by the new-activity constructor and read only when Activity is still null at save
    /// time.
    /// </summary>
    Guid ProjectId;

    public ActivityPage(ActivityListItem activity)
    {
        InitializeComponent();

        // The page edits its own Activity2 copy, not the ActivityListItem it was given.
        Activity = new Activity2
        {
            Id = activity.Id,
            Active = activity.Active,
            DisplayInReports = activity.DisplayInReports,
            Name = activity.Name,
            ProjectId = activity.ProjectId,
            Description = activity.Description
        };

        LabelTitle.Text = L10n.Localize("UpdateActivity");

        ActivityName.Text = Activity.Name;
        ActivityDescription.Text = Activity.Description;
        SwitchActive.IsToggled = Activity.Active;
        SwitchDisplayInReports.IsToggled = Activity.DisplayInReports;

        BindingContext = new ActivityViewModel();
    }

    public ActivityPage(Guid projectId)
    {
        ProjectId = projectId;
        InitializeComponent();

        LabelTitle.Text = L10n.Localize("AddActivity");

        SwitchActive.IsToggled = true;
        SwitchDisplayInReports.IsToggled = true;

        BindingContext = new ActivityViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        bool loggedIn = await LoginManager.IsLoggedInAsync();
        if (!loggedIn)
        {
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            if (window != null)
            {
                window.Page = new AppShell();
            }
        }
    }

    async void ButtonSave_Clicked(object sender, EventArgs e)
    {
        if (ValidateInput())
        {
            if (Activity == null)
            {
                // A failed save keeps this object, so a retry posts the same Id instead of
                // generating another.
                Activity = new Activity2();
                Activity.Id = Guid.NewGuid();
                Activity.ProjectId = ProjectId;
            }

            Activity.Name = ActivityName.Text;
            Activity.Description = ActivityDescription.Text;
            Activity.Active = SwitchActive.IsToggled;
            Activity.DisplayInReports = SwitchDisplayInReports.IsToggled;

            // On success SaveActivity has sent the PoppedMessage.
            if (await SaveActivity())
            {
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await Navigation.PopModalAsync();
                }
            }
        }
    }

    async Task<bool> SaveActivity()
    {
        bool saveSucceded = await new ActivityService().PostActivity(Activity);

        if (!saveSucceded)
        {
            // Overwrites any validation message; the page stays open for another try.
            ValidationErrors.Text = L10n.Localize("ErrorSavingActivity");
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
        }

        return saveSucceded;
    }

    bool ValidateInput()
    {
        bool OK = true;

        // Only the name is required; an empty description passes.
        if (String.IsNullOrEmpty(ActivityName.Text))
        {
            ValidationErrors.Text = L10n.Localize("ValidateName");
            OK = false;
        }

        return OK;
    }

    void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        // Pops only when a modal is on the stack, as the save path does.
        if (Shell.Current.Navigation.ModalStack.Any())
        {
            Navigation.PopModalAsync();
        }
    }
}
