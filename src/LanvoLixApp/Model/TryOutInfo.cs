namespace LanvoLixApp.Model;

/// <summary>
/// The free trial sign-up, filled step by step by the TryOut pages and sent as one request.
/// </summary>
public class TryOutInfo
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }
    public string Email { get; set; }
    public string TelephoneNo { get; set; }
    public string Password { get; set; }
    public string Project { get; set; }
    public string Activity1 { get; set; }
    public string Activity2 { get; set; }
    public string Source { get; set; }
    public string Language { get; set; }
}
