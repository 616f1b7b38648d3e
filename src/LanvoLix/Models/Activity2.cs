namespace LanvoLix.Models
{
    /// <summary>
    /// An activity of a project; the one activity type that ActivityService reads and saves.
    /// </summary>
    public class Activity2
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Active { get; set; }

        public bool DisplayInReports { get; set; }
    }
}
