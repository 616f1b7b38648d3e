namespace LanvoLixApp.Model;

/// <summary>
/// A date range that has been approved, with the reason in the comment.
/// </summary>
public class ApprovedPeriod
{
    /// <summary>
    ///     The id of the ApprovedPeriod
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    ///     Comment (i.e. reason for the period approval)
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    ///     The starting date of the approved period
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>
    ///     The ending date of the approved period
    /// </summary>
    public DateTime EndDate { get; set; }
}
