using System.Collections.ObjectModel;
using System.ComponentModel;

namespace UIComponents.ViewModels
{
    /// <summary>
    /// A node of a tick-box tree. Ticking or clearing a node does the same to every node under it;
    /// null (part of the children ticked) is left to the node alone.
    /// </summary>
    public class SelectableView : INotifyPropertyChanged
    {
        private bool? _isSelected = false;

        public string Name { get; set; }

        public SelectableView Parent { get; set; }

        public ObservableCollection<SelectableView> Items { get; set; }

        public bool? IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }

                if (value.HasValue && Items != null)
                {
                    foreach (var item in Items)
                        item.IsSelected = value;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
