/*
 * Represents a file attached to an expense item entry as a selectable row with an optional image
 * preview. IsSelected and ImageSrc raise PropertyChanged on each assignment, so a preview assigned
 * after the row is shown still reaches bound views, while the other properties raise nothing.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace LanvoLix.Models
{
    public class ExpenseItemFileListItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private ImageSource _imageSrc;

        public Guid Id { get; set; }
        public Guid ExpenseItemEntryId { get; set; }
        public string Uri { get; set; }

        public string Description { get; set; }
        public string FileName { get; set; }
        public DateTime Created { get; set; }

        /// <summary>
        /// Held as a raw stream beside ImageSrc, and nothing in this class reads, resets or
        /// disposes it.
        /// </summary>
        public Stream ImageStream { get; set; }

        public DateTime Updated { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public ImageSource ImageSrc
        {
            get => _imageSrc;
            set
            {
                _imageSrc = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageSrc)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
