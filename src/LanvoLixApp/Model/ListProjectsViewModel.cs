using LanvoLix.Models;

namespace LanvoLixApp.Model;

/// <summary>
/// Holds the project selected on the projects screen.
/// </summary>
public class ListProjectsViewModel
{
    public ProjectListItem SelectedItem { get; set; }
}
