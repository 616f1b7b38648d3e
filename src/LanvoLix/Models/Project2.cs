using System.Collections.Generic;

namespace LanvoLix.Models
{
    /// <summary>
    /// A project with its settings and activity names, as GET Projects2 returns it and Projects2/Save takes it.
    /// </summary>
    public class Project2
    {
        public Guid Id { get; set; }

        public Guid OrganisationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Active { get; set; }

        public bool DisplayInReports { get; set; }

        public bool IsActivityRequired { get; set; }

        public bool IsTimeTrackingCodeRequired { get; set; }

        public string CreatedByUserId { get; set; }

        public List<ApiActivityInfo> Activities { get; set; }
    }
}
