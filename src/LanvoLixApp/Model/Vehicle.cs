namespace LanvoLixApp.Model;

/// <summary>
/// A vehicle of the organisation that mileage is recorded for.
/// </summary>
public class Vehicle
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
