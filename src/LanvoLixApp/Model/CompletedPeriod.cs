/*
 * Describes one user's work period with its dates, comment and approval flags. It also carries a
 * row count, total hours (null when no total is set) and the totals per parent project and per
 * project within it.
 */
namespace LanvoLixApp.Model;

public class CompletedPeriod
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public Guid PeriodId { get; set; }
    public int RowCount { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Comment { get; set; }
    public bool Active { get; set; }
    public bool IsPeriodCompleted { get; set; }
    public bool IsPeriodApproved { get; set; }
    public double? TotalHours { get; set; }

    public List<ParentProjectTotal> ParentProjects { get; set; }
    public List<ProjectTotal> Projects { get; set; }
}
