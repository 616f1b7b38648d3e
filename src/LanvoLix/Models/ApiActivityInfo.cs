namespace LanvoLix.Models
{
    /// <summary>
    /// The name of one activity of a project, as listed in Project2.Activities.
    /// </summary>
    public class ApiActivityInfo
    {
        public Guid Id { get; set; }

        public string ActivityName { get; set; }
    }
}
