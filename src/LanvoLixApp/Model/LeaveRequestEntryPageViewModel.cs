/*
 * Holds the activities to choose from, the selected activity and the leave request being entered.
 */
using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

public class LeaveRequestEntryPageViewModel
{
    public List<Activity2> Activities { get; set; }
    public Activity2 SelectedActivity { get; set; }
    public LeaveRequestListItem LeaveRequest { get; set; }
}
