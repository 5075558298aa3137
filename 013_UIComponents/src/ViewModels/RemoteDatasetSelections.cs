using System.Linq;

namespace UIComponents.ViewModels
{
    /// <summary>
    /// The root of the remote datasets tree: its items are regions. It keeps the count of ticked
    /// sites shown above the tree.
    /// </summary>
    public class RemoteDatasetSelections : SelectableView
    {
        private int _selectedRemoteDatasetCount;

        /// <summary>
        /// Regions ticked in full.
        /// </summary>
        public int SelectedItemsCount => Items == null ? 0 : Items.Count(i => i.IsSelected == true);

        /// <summary>
        /// True when some regions are ticked or part-ticked and others are not.
        /// </summary>
        public bool IsThreeState => Items != null && Items.Any(i => i.IsSelected != false) && Items.Any(i => i.IsSelected != true);

        public int SelectedRemoteDatasetCount
        {
            get => _selectedRemoteDatasetCount;
            set
            {
                if (_selectedRemoteDatasetCount != value)
                {
                    _selectedRemoteDatasetCount = value;
                    OnPropertyChanged(nameof(SelectedRemoteDatasetCount));
                }
            }
        }

        /// <summary>
        /// Ticks or clears every region, and through them every council and site. Returns whether
        /// the tree has any items to change.
        /// </summary>
        public bool SetItemSelection(bool isSelected)
        {
            IsSelected = isSelected;
            return Items != null && Items.Count > 0;
        }
    }
}
