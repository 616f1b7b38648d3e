namespace LanvoLixApp.Model;

/// <summary>
/// Holds the selected year on the annual leave overview.
/// </summary>
public class ListOverviewAnnualLeaveViewModel
{
    public OverviewAnnualLeaveListItem SelectedItem { get; set; }
}
