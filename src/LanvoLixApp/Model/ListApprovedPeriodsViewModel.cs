using LanvoLix.Models;

namespace LanvoLixApp.Model;

/// <summary>
/// Holds the selected period on the approve hours screen.
/// </summary>
public class ListApprovedPeriodsViewModel
{
    public ApprovedPeriodListItem SelectedItem { get; set; }
}
