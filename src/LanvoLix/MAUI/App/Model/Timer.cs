/*
 * Holds a timer record: its state, creation and stop times, the project, activity, rate and
 * comment it belongs to, and its recorded intervals. Many of its fields share their names with
 * those of HoursEntry.
 */
namespace LanvoLix;

public class Timer
{
    public Guid Id { get; set; }

    public TimerState State { get; set; }
    public DateTime Created { get; set; }
    public string? ApplicationUserId { get; set; }
    /// <summary>
    /// Each TimerInterval in this collection refers back to its timer through TimerId and Timer.
    /// </summary>
    public virtual ICollection<TimerInterval>? TimerIntervals { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? HourlyRateId { get; set; }
    public string? Comment { get; set; }
    public bool Travel { get; set; }
    public DateTime StopDateTime { get; set; }
    public string? Progress { get; set; }
    public string? TimeZone { get; set; }
    public long UtcTimeOffSet { get; set; }
    public bool StoreStartEndTime { get; set; }
    public int Sequence { get; set; }
    public string? LocationStartTime { get; set; }
    public string? LocationEndTime { get; set; }
}
