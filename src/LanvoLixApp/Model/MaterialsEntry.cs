namespace LanvoLixApp.Model;

/// <summary>
/// An amount of one material used by a user on a project, with an optional parent project and
/// activity. The names are filled in by the server.
/// </summary>
public class MaterialsEntry
{
    public Guid Id { get; set; }
    public DateTime? Date { get; set; }
    public Guid MaterialUnitId { get; set; }
    public string MaterialUnitName { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public string ActivityName { get; set; }
    public decimal Amount { get; set; }
    public decimal Costs { get; set; }
    public string Description { get; set; }
    public string ApplicationUserId { get; set; }
    public string UserName { get; set; }
    public DateTime EntryCreated { get; set; }
    public bool FromRestService { get; set; }
}
