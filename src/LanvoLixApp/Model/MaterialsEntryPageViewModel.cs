using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

/// <summary>
/// Backs the material entry page: the project, the activities and the entry being edited.
/// </summary>
public class MaterialsEntryPageViewModel
{
    public Project SelectedProject { get; set; }
    public Project SelectedParentProject { get; set; }
    public List<Activity2> Activities { get; set; }
    public Activity2 SelectedActivity { get; set; }
    public MaterialUnit SelectedMaterial { get; set; }
    public MaterialsEntry MaterialEntry { get; set; }
}
