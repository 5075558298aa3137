/*
 * Holds tri-state selection over a region's councils. Setting IsSelected copies the value, null
 * included, into every council, and councils call OnCountrySelectionChanged to recompute the
 * region as true, false or null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataModels;

namespace UIComponents.Models
{
    public class ActiveDataSet_Region:ModelBase
    {
        public ObservableCollection<ActiveDataSet_Council> Councils { get; } =
            new ObservableCollection<ActiveDataSet_Council>();

        public string RegionName { get; set; }

        private bool? _isSelected = false;

        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                foreach (var council in Councils)
                {
                    council.IsSelected = value;
                }
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public void OnCountrySelectionChanged()
        {
            // Partially selected
            if (Councils.Where(a => a.IsSelected == null).Any())
                _isSelected = null;
            // Selected
            else if (Councils.Where(a => a.IsSelected == true).Count() == Councils.Count)
                _isSelected = true;
            else if (Councils.Where(a => a.IsSelected == true).Any() && IsSelected != null)
                IsSelected = null;
            else if (!Councils.Where(a => a.IsSelected == true).Any())
                _isSelected = false;
            OnPropertyChanged(nameof(IsSelected));
        }

    }
}
