/*
 * Holds the state of the hours entry form: the project and parent project lists, the chosen
 * projects and the hours entry being edited.
 */
using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

public class HoursEntryPageViewModel
{
    public LanvoLix.Services.Project SelectedProject { get; set; }
    public LanvoLix.Services.Project SelectedParentProject { get; set; }
    public LanvoLix.HoursEntry SelectedItem { get; set; }
    public List<LanvoLix.Services.Project> Projects { get; set; }
    public List<LanvoLix.Services.Project> ParentProjects { get; set; }
}
