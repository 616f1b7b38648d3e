/*
 * A parent project's total time and its sub-projects' totals; DecodedName turns HTML entities into
 * text.
 */
namespace LanvoLixApp.Model;

public class ParentProjectTotal
{
    public string Name { get; set; }

    public string DecodedName
    {
        get => System.Net.WebUtility.HtmlDecode(Name);
    }

    public string ProjectTotalTime { get; set; }
    public List<ProjectTotal> SubProjects { get; set; }
}
