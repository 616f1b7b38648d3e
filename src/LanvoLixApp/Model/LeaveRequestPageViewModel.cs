using LanvoLix.Models;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

/// <summary>
/// Backs the open leave request lists.
/// </summary>
public class LeaveRequestPageViewModel
{
    public ObservableCollection<LeaveRequestListItem> LeaveRequests { get; set; }
    public LeaveRequestListItem SelectedLeaveRequest { get; set; }
    public bool IsSelected { get; set; }
}
