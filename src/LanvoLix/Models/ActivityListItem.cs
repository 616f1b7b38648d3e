/*
 * Holds one activity row for a selectable list, pairing raw flags with display strings rebuilt
 * from them on each read. Only IsSelected raises PropertyChanged, so a view bound to ActiveText or
 * DisplayInReportsText shows new text only when it reads the property again.
 */
using System;
using System.ComponentModel;

namespace LanvoLix.Models
{
    public class ActivityListItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }
        /// <summary>
        /// Chosen between two L10n.Localize keys according to Active, and recomputed on every read.
        /// </summary>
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

        public bool DisplayInReports { get; set; }

        public string Description { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            // Raises the event on every assignment, even when the new value equals the old one.
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public bool AvailableForAllProjects { get; set; }
        public bool AvailableForSubProjects { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
