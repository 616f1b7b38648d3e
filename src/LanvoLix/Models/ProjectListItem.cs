/*
 * Holds one project row for a selectable list, with flags for status, reporting and whether an
 * activity or time tracking code is required. Each flag has a text form chosen between two
 * L10n.Localize keys on every read, and the row also carries the project's activities. Only
 * IsSelected raises PropertyChanged, so changing a flag does not notify views bound to its text
 * property.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LanvoLix.Models
{
    public class ProjectListItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid OrganisationId { get; set; }

        public bool Active { get; set; }

        public bool IsActivityRequired { get; set; }

        public bool IsTimeTrackingCodeRequired { get; set; }

        public string ActiveText
        {
            get
            {
                return Active ? L10n.Localize("StatusActive") : L10n.Localize("StatusInactive");
            }
        }
        
        public string DisplayInReportsText
        {
            get
            {
                return DisplayInReports ? L10n.Localize("DisplayInReportYes") : L10n.Localize("DisplayInReportNo");
            }
        }

        /// <summary>
        /// True selects the "ActivityRequiredYes" key and false the "ActivityRequiredNo" key, and
        /// no other state affects the result.
        /// </summary>
        public string IsActivityRequiredText
        {
            get
            {
                return IsActivityRequired ? L10n.Localize("ActivityRequiredYes") : L10n.Localize("ActivityRequiredNo");
            }
        }

        public string IsTimeTrackingCodeRequiredText
        {
            get
            {
                return IsTimeTrackingCodeRequired ? L10n.Localize("TimeTrackingCodeRequiredYes") : L10n.Localize("TimeTrackingCodeRequiredNo");
            }
        }

        public bool DisplayInReports { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Null until assigned, since no initializer creates the list.
        /// </summary>
        public List<ApiActivityInfo> Activities { get; set; }

        /// <summary>
        /// A string, unlike the Guid identifiers above.
        /// </summary>
        public string CreatedByUserId { get; set; }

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
