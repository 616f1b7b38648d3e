using System.ComponentModel;

namespace LanvoLixApp.Model;

/// <summary>
/// One year of the annual leave overview as a list row. Only IsSelected raises change notification.
/// </summary>
public class OverviewAnnualLeaveListItem : INotifyPropertyChanged
{
    private bool isSelected;

    public Guid Id { get; set; }
    public int Year { get; set; }
    public decimal EntitledHours { get; set; }
    public decimal HoursTaken { get; set; }
    public decimal Remaining { get; set; }
    public List<UserLeavePreviousYearInfo> LeavePreviousYear { get; set; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
