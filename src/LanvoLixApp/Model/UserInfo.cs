namespace LanvoLixApp.Model;

/// <summary>
/// A user's id and display name.
/// </summary>
public class UserInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
}
