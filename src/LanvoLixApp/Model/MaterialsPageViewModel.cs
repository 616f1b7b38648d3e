using LanvoLix.Services;

namespace LanvoLixApp.Model;

/// <summary>
/// Project pickers and the selected entry of the materials list.
/// </summary>
public class MaterialsPageViewModel
{
    public List<Project> ParentProjects { get; set; }
    public List<Project> Projects { get; set; }
    public Project SelectedParentProject { get; set; }
    public Project SelectedProject { get; set; }
    public MaterialsEntry SelectedItem { get; set; }
    public MaterialsEntry SelectedMaterialsEntry { get; set; }
}
