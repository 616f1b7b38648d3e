namespace LanvoLix.Services;

/// <summary>
/// A project as the pickers show it (GET Projects, ParentProjects and SubProjects).
/// </summary>
public class Project
{
    public Guid Id { get; set; }
    public string ProjectId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public string Author { get; set; }
    public bool IsSelected { get; set; }
}
