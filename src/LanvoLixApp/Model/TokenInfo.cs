namespace LanvoLixApp.Model;

/// <summary>
/// The tokens that POST Token and POST Token/Refresh return; kept in secure storage as JSON.
/// </summary>
public class TokenInfo
{
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public DateTime Expires { get; set; }
}
