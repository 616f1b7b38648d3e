/*
 * Pairs an activity name with its total time; DecodedName HTML-decodes Name, so "R&amp;D" reads
 * "R&D".
 */
namespace LanvoLixApp.Model;

public class ActivityTotal
{
    public string Name { get; set; }

    public string DecodedName
    {
        get => System.Net.WebUtility.HtmlDecode(Name);
    }

    public string TotalTime { get; set; }
}
