/*
 * One start-to-end span of a timer, linked back through TimerId and Timer.
 */
namespace LanvoLix;

public class TimerInterval
{
    public Guid Id { get; set; }

    public Guid TimerId { get; set; }

    public Timer Timer { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
