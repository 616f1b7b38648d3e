using System;

namespace LanvoLix.Models
{
    /// <summary>
    /// An invitation for a new user of the organisation, valid until ExpirationDate.
    /// </summary>
    public class NewUserRequest
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Language { get; set; }
        public Guid OrganisationId { get; set; }
        public string RequestorEmail { get; set; }
        public string Role { get; set; }
    }
}
