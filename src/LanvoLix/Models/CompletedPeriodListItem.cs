/*
 * Describes a completed period as a selectable row, carrying its date range, a total hours string,
 * per-project and per-parent-project totals and a Completed flag. Comment and date formatting
 * behave like those of the approved-period row, and only IsSelected raises PropertyChanged.
 */
using LanvoLixApp.Model;
using System.ComponentModel;
using System.Globalization;

namespace LanvoLix.Models
{
    public class CompletedPeriodListItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private string _comment;

        public Guid Id { get; set; }

        public string Comment
        {
            get { return _comment; }
            set
            {
                // Null or empty input is replaced by the text L10n.Localize returns for "Period".
                if (!string.IsNullOrEmpty(value))
                {
                    _comment = value;
                }
                else
                {
                    _comment = L10n.Localize("Period");
                }
            }
        }

        public Guid PeriodId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Stored as a string rather than a number, so no parsing or formatting happens here.
        /// </summary>
        public string TotalHours { get; set; }
        public List<ParentProjectTotal> ParentProjects { get; set; }
        public List<ProjectTotal> Projects { get; set; }
        /// <summary>
        /// Joins the two short-date strings with " - " between them.
        /// </summary>
        public string FormattedDateRange { get { return this.FormattedStartDate + " - " + this.FormattedEndDate; } }

        public string FormattedStartDate { get { return this.StartDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }

        public string FormattedEndDate { get { return this.EndDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); } }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public bool Completed { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
