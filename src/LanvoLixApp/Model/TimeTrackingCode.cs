namespace LanvoLixApp.Model;

/// <summary>
/// A time-tracking code of the organisation, chosen for an hour entry.
/// </summary>
public class TimeTrackingCode
{
    public Guid Id { get; set; }
    public string Code { get; set; }
}
