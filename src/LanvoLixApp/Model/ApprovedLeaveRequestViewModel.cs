/*
 * Holds the state of the approved leave request screen: the users to choose from, the chosen user,
 * a date range, the leave request list and the current selection.
 */
using LanvoLix.Models;
using LanvoLix.Services;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

public class ApprovedLeaveRequestViewModel
{
    public List<UserInfo> Users { get; set; }
    public UserInfo SelectedUser { get; set; }
    public DateTime SelectedStartDate { get; set; }
    public DateTime SelectedEndDate { get; set; }
    public LeaveRequest SelectedLeaveRequest { get; set; }
    public ObservableCollection<LeaveRequestListItem> LeaveRequests { get; set; }
    public LeaveRequestListItem SelectedItem { get; set; }
    public bool IsSelected { get; set; }
}
