namespace LanvoLixApp.Model;

/// <summary>
/// A trip with one vehicle for a project: the odometer at the start and the end, and the distance
/// between them. The names are filled in by the server.
/// </summary>
public class TravelDistanceEntry
{
    public Guid Id { get; set; }
    public string ApplicationUserId { get; set; }
    public string UserName { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public Guid? ParentProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public string ActivityName { get; set; }
    public Guid VehicleId { get; set; }
    public string VehicleName { get; set; }
    public decimal StartValue { get; set; }
    public decimal EndValue { get; set; }
    /// <summary>
    /// The distance, EndValue - StartValue.
    /// </summary>
    public decimal Amount { get; set; }
    public string ValuesLabel => StartValue + " - " + EndValue;
    public string Comment { get; set; }
    public DateTime Date { get; set; }
    public DateTime Created { get; set; }
}
