using System.Globalization;
using LanvoLixApp.Model;

namespace LanvoLix.Models
{
    /// <summary>
    /// A leave request as a list row: the request's own fields plus the texts the lists show.
    /// Status 0 is open, 1 approved, 2 rejected.
    /// </summary>
    public class LeaveRequestListItem : LeaveRequest
    {
        public string FormattedDateRange { get { return this.FormattedStartDate + " - " + this.FormattedEndDate; } }

        public string FormattedStartDate { get { return this.StartDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }

        public string FormattedEndDate { get { return this.EndDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }

        public string StatusLabel
        {
            get
            {
                return Status == 1 ? L10n.Localize("Approved") : Status == 2 ? L10n.Localize("Rejected") : L10n.Localize("Open");
            }
        }
    }
}
