namespace LanvoLixApp.Model;

/// <summary>
/// A material of the organisation that entries are counted in.
/// </summary>
public class MaterialUnit
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
}
