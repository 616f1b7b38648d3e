/*
 * Describes one expense item: who entered it, its project, optional parent project and activity,
 * cost, date and notes. FormattedProjectName builds the display name from the two project names.
 */
namespace LanvoLixApp.Model;

public class ExpenseItemEntry
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public string UserName { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public Guid? ParentProjectId { get; set; }
    public string ParentProjectName { get; set; }
    /// <summary>
    /// A parent "Alpha" with project "Build" gives "Alpha - Build"; a null, empty or
    /// whitespace-only parent name gives just ProjectName.
    /// </summary>
    public string FormattedProjectName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(ParentProjectName))
            {
                return ProjectName;
            }

            return ParentProjectName + " - " + ProjectName;
        }
    }

    public Guid? ActivityId { get; set; }
    public string ActivityName { get; set; }
    public string Description { get; set; }
    public decimal Cost { get; set; }
    public DateTime Date { get; set; }
    public DateTime Created { get; set; }
    public string Notes { get; set; }
}
