/*
 * Describes a named, described hourly rate for an organisation, with a flag marking it active.
 */
namespace LanvoLixApp.Model;

public class HourlyRate
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public decimal Rate { get; set; }
    public bool Active { get; set; }
}
