using LanvoLix.Models;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

/// <summary>
/// The leave request whose days are managed, its days and the selected day. Days can be changed
/// only while the request is open.
/// </summary>
public class LeaveDetailPageViewModel
{
    public LeaveRequestListItem LeaveRequestListItem { get; set; }
    public ObservableCollection<LeaveDetailListItem> LeaveDetails { get; set; }
    public LeaveDetailListItem SelectedItem { get; set; }
    public bool ShowLeaveButtons => LeaveRequestListItem?.Status == 0;
}
