namespace LanvoLix.MAUI.App.Model;

/// <summary>
/// Where the device was when an entry or timer started or ended; stored as JSON in the entry.
/// </summary>
public class UserLocation
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AccuracyMeters { get; set; }
    public string Address { get; set; }
}
