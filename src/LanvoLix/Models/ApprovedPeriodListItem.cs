/*
 * Represents an approved period as a selectable row whose comment falls back to a localized
 * default and whose dates are shown as short, culture-formatted text. IsSelected is the only
 * property that raises PropertyChanged.
 */
using System.ComponentModel;
using System.Globalization;

namespace LanvoLix.Models
{
    public class ApprovedPeriodListItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private string _comment;

        public Guid Id { get; set; }

        public string Comment
        {
            get { return _comment; }
            // Null or empty input stores the text from L10n.Localize for key "Period", while
            // whitespace-only input is kept as given. Until the setter first runs, the getter
            // returns null.
            set
            {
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

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
        
        public string FormattedDateRange { get { return this.FormattedStartDate + " - " + this.FormattedEndDate; } }

        /// <summary>
        /// Formatted with the short date pattern of the current culture at the moment of the read.
        /// </summary>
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

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
