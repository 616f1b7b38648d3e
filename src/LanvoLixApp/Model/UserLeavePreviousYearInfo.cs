using System.Globalization;

namespace LanvoLixApp.Model;

/// <summary>
/// Leave hours carried over from a previous year, to be taken before ValidBefore.
/// </summary>
public class UserLeavePreviousYearInfo
{
    public DateTime ValidBefore { get; set; }
    public decimal Hours { get; set; }
    public decimal HoursTaken { get; set; }
    public decimal Remaining { get; set; }

    public string FormattedValidBefore { get { return ValidBefore.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }
}
