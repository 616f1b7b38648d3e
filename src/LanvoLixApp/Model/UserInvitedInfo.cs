namespace LanvoLixApp.Model;

/// <summary>
/// The invitation just sent, shown on the invite completed page.
/// </summary>
public class UserInvitedInfo
{
    public string Email { get; set; }
    public string Organisation { get; set; }
    public string Role { get; set; }
}
