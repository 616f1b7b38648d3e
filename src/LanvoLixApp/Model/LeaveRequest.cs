/*
 * Describes one leave request: the user, the leave activity, the date range, a comment, when it
 * was created, and an integer status.
 */
namespace LanvoLixApp.Model;

public class LeaveRequest
{
    /// <summary>
    ///     The id of the LeaveRequest
    /// </summary>
    public Guid Id { get; set; }

    public string ApplicationUserId { get; set; }
    public string UserName { get; set; }
    public Guid ActivityId { get; set; }
    public string ActivityName { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Comment { get; set; }
    public DateTime Created { get; set; }
    public int Status { get; set; }
}
