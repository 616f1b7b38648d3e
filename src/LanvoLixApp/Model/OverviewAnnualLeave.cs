namespace LanvoLixApp.Model;

/// <summary>
/// A user's leave entitlement and use for one year, with the hours left over from earlier years.
/// </summary>
public class OverviewAnnualLeave
{
    public Guid Id { get; set; }
    public string UserId { get; set; }
    public int Year { get; set; }
    public decimal EntitledHours { get; set; }
    public decimal HoursTaken { get; set; }
    public decimal Remaining { get; set; }
    public List<UserLeavePreviousYearInfo> LeavePreviousYear { get; set; }
}
