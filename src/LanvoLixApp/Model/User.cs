namespace LanvoLixApp.Model;

/// <summary>
/// A user's hours in an approval period, whether they are approved, and the totals per parent
/// project and project.
/// </summary>
public class User
{
    public Guid Id { get; set; }
    public string UserName { get; set; }

    public string DecodedUserName
    {
        get => System.Net.WebUtility.HtmlDecode(UserName);
    }

    public bool Approved { get; set; }
    public string TotalTime { get; set; }
    public decimal ContractHours { get; set; }

    public string FormattedContractHours
    {
        get => ContractHours.ToString("0.##");
    }

    public List<ParentProjectTotal> ParentProjects { get; set; }
    public List<ProjectTotal> Projects { get; set; }
}
