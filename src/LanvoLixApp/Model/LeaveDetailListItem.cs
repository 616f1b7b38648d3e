/*
 * A list row for one leave day: its date, its hours, and the date and weekday as display text.
 * FormattedDate and Weekday are computed from Date on every read, but because no property except
 * IsSelected notifies, a Date or Hours changed after binding is not shown again.
 */
using System.ComponentModel;
using System.Globalization;

namespace LanvoLixApp.Model;

/// <summary>
/// One day of a leave request with its hours. Only IsSelected raises change notification.
/// </summary>
public class LeaveDetailListItem : INotifyPropertyChanged
{
    private bool isSelected;

    public Guid Id { get; set; }
    public Guid LeaveRequestId { get; set; }
    public DateTime Date { get; set; }
    public decimal Hours { get; set; }

    public string FormattedDate { get { return Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }

    public string Weekday { get { return Utilities.Utilities.GetWeekdayFromDate(Date); } }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            // Raised on every set, even when the new value equals the old one.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
