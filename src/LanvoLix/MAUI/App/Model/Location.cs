namespace LanvoLix.MAUI.App.Model;

/// <summary>
/// A work location of a project, chosen for an hour entry.
/// </summary>
public class Location
{
    public Guid Id { get; set; }
    public string LocationName { get; set; }
}
