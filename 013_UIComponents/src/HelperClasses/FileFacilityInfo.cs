/*
 * Describes one facility file in a list of duplicates: its name, code, location and whether it
 * already exists, plus a per-item duplicate choice and selection state. The setters for the
 * choice, the selection and the selectable flag raise PropertyChanged, so bound views and owning
 * view models can react. Only CanBeSelected skips the event when the value is unchanged.
 */
using System.ComponentModel;

namespace UIComponents.HelperClasses
{
    public class FileFacilityInfo : INotifyPropertyChanged
    {
        private DuplicateOption _duplicateOption;
        private bool _isSelected;

        public string FacilityName { get; set; }
        public string HFRCode { get; set; }
        public string FileLocation { get; set; }
        public bool IsExisting { get; set; }

        public DuplicateOption DuplicateOption
        {
            get => _duplicateOption;
            set
            {
                _duplicateOption = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DuplicateOption)));
                // NewFileText is computed from DuplicateOption, so it is announced alongside it.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewFileText)));
            }
        }

        /// <summary>
        /// For example, DuplicateOption.Skip gives "Skipped" and any other option gives "Skip".
        /// </summary>
        public string NewFileText => DuplicateOption == DuplicateOption.Skip ? "Skipped" : "Skip";

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _canBeSelected = true;
        public bool CanBeSelected
        {
            get => _canBeSelected;
            set
            {
                if (_canBeSelected != value)
                {
                    _canBeSelected = value;
                    OnPropertyChanged(nameof(CanBeSelected));
                }
            }
        }
        // Implementing the INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
    }


}
