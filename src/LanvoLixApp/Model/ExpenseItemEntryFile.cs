namespace LanvoLixApp.Model;

/// <summary>
/// A receipt file of an expense line; Uri is the file's id in the file routes.
/// </summary>
public class ExpenseItemEntryFile
{
    public Guid Id { get; set; }
    public Guid ExpenseItemEntryId { get; set; }
    public string Uri { get; set; }
    public string Description { get; set; }
    public string FileName { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}
