/*
 * Row model for a file list in a WPF view. It carries the file's path, name and HfrCode, a
 * background brush and status flags, and raises PropertyChanged so bound controls refresh. IsSkip,
 * IsDelete and IsKeep act as a choice of one: turning any of them on turns the other two off and
 * raises events for every changed name. Turning one off leaves the others untouched. Setters raise
 * events only when the value actually changes.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace UIComponents.Models
{
    public class FileItem : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isCompleted;
        private bool _isFailed;
        private bool _isDelete;
        private bool _isKeep;
        /// <summary>
        /// A new item starts as skipped, with keep and delete off.
        /// </summary>
        private bool _isSkip = true;
        private Brush _rowBackgroundColor = Brushes.Transparent;

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string HfrCode { get; set; }

        public bool IsSkip
        {
            get { return _isSkip; }
            set
            {
                if (_isSkip != value)
                {
                    _isSkip = value;
                    OnPropertyChanged("IsSkip");

                    // Backing fields are written directly, so the other setters' clearing logic
                    // and change checks do not run. For example, with IsKeep true, setting IsSkip
                    // true clears keep and delete and raises events for IsSkip, IsKeep and
                    // IsDelete.
                    if (_isSkip)
                    {
                        _isKeep = false;
                        _isDelete = false;
                        OnPropertyChanged("IsKeep");
                        OnPropertyChanged("IsDelete");
                    }
                }
            }
        }

        public bool IsDelete
        {
            get
            {
                return _isDelete;
            }
            set
            {
                if (_isDelete != value)
                {
                    _isDelete = value;
                    OnPropertyChanged("IsDelete");
                    // Only switching on clears the others. Setting IsDelete to false afterwards
                    // leaves all three flags false.
                    if (_isDelete)
                    {
                        _isSkip = false;
                        _isKeep = false;
                        OnPropertyChanged("IsSkip");
                        OnPropertyChanged("IsKeep");
                    }
                }
            }
        }
        public bool IsKeep
        {
            get
            {
                return _isKeep;
            }
            set
            {
                if (_isKeep != value)
                {
                    _isKeep = value;
                    OnPropertyChanged("IsKeep");
                    if (_isKeep)
                    {
                        _isSkip = false;
                        _isDelete = false;
                        OnPropertyChanged("IsSkip");
                        OnPropertyChanged("IsDelete");
                    }
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bound controls do not see later
        /// updates to it.
        /// </summary>
        public string ValidationStatus { get; set; } // Properties for validation status and UI

        public Brush RowBackgroundColor
        {
            get => _rowBackgroundColor;
            set
            {
                // Brush comparison is by reference, so assigning a different brush instance of the
                // same colour still raises the event.
                if (_rowBackgroundColor != value)
                {
                    _rowBackgroundColor = value;
                    OnPropertyChanged(nameof(RowBackgroundColor));
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                if (_isCompleted != value)
                {
                    _isCompleted = value;
                    OnPropertyChanged(nameof(IsCompleted));
                }
            }
        }

        public bool IsFailed
        {
            get { return _isFailed; }
            set
            {
                if (_isFailed != value)
                {
                    _isFailed = value;
                    OnPropertyChanged(nameof(IsFailed));
                }
            }
        }

        /// <summary>
        /// List controls without an item template display the file name.
        /// </summary>
        public override string ToString() => FileName;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional invoke does nothing when no listener is attached.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
