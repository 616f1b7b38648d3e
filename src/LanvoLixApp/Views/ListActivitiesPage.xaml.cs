using CommunityToolkit.Mvvm.Messaging;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Views;

/// <summary>
/// The activities of one project (or, opened without a project, those that belong to none):
/// add one, or tap one to edit it.
/// </summary>
public partial class ListActivitiesPage : LanvoLixBasePage
{
    readonly Guid projectId;

    public ListActivitiesPage() : this(null)
    {
    }

    public ListActivitiesPage(ProjectListItem project)
    {
        InitializeComponent();

        projectId = project?.Id ?? Guid.Empty;
        LabelProject.Text = project?.Name;

        // Closing the activity page after a save reloads the list.
        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) => await GetActivities());
        BindingContext = new ActivityViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await GetActivities();
    }

    private async Task GetActivities()
    {
        var activities = await new ActivityService().GetActivities3(projectId.ToString());

        Activities.ItemsSource = new ObservableCollection<ActivityListItem>(activities.Select(a => new ActivityListItem()
        {
            Id = a.Id,
            ProjectId = a.ProjectId,
            Name = a.Name,
            Description = a.Description,
            Active = a.Active,
            DisplayInReports = a.DisplayInReports
        }).OrderBy(a => a.Name));
    }

    private async void AddActivity_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ActivityPage(projectId)));
    }

    private async void Activities_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Activities.SelectedItem is ActivityListItem activity)
        {
            // Cleared so that tapping the same row again opens it again.
            Activities.SelectedItem = null;
            await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ActivityPage(activity)));
        }
    }
}
