/*
 * Represents one user as a selectable row with approval state, time totals kept as preformatted
 * strings, and project and parent-project breakdowns. Only IsSelected raises PropertyChanged, and
 * it does so on every assignment.
 */
using LanvoLixApp.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LanvoLix.Models
{
    public class UserListItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public Guid Id { get; set; }

        public string UserName { get; set; }

        public bool Approved { get; set; }

        public string ProjectTotalTime { get; set; }

        public string ContractHours { get; set; }

        /// <summary>
        /// Both lists start null, since no initializer creates them.
        /// </summary>
        public List<ParentProjectTotal> ParentProjects { get; set; }
        public List<ProjectTotal> Projects { get; set; }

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
