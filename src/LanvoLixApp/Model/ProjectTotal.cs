/*
 * A project's total time and its activities' totals; DecodedName turns HTML entities into text.
 */
namespace LanvoLixApp.Model;

public class ProjectTotal
{
    public string Name { get; set; }

    public string DecodedName
    {
        get => System.Net.WebUtility.HtmlDecode(Name);
    }

    public string ProjectTotalTime { get; set; }
    public List<ActivityTotal> Activities { get; set; }
}
