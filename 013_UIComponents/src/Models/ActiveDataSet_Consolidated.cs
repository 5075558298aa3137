/*
 * Holds tri-state selection for a flat group of facilities. Setting IsSelected pushes true or
 * false into each facility, and each facility's change calls OnFacilitySelectionChanged to
 * recompute the group as true, false or null for mixed, while Description reports the counts.
 */
using System.Linq;
using DataModels;

namespace UIComponents.Models
{
    public class ActiveDataSet_Consolidated : ModelBase
    {
        public FacilitiesSmartCollection Facilities { get; } = new FacilitiesSmartCollection();
        
        /// <summary>
        /// For example, 2 selected out of 5 reads "2 of 5 Linked Datasets".
        /// </summary>
        public string Description => $"{Facilities.Where(a=>a.IsSelected).Count()} of {Facilities.Count} Linked Datasets";

        public void OnDescriptionChanged()
        {
            OnPropertyChanged(nameof(Description));
        }

        private bool? _isSelected = false;

        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                foreach (var facility in Facilities)
                {
                    // Null means mixed and leaves every facility as it is.
                    if (value != null)
                        facility.IsSelected = (bool)value;
                }

                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(Description));
            }
        }

        public void OnFacilitySelectionChanged()
        {
            // Selected
            if (Facilities.Where(a => a.IsSelected).Count() == Facilities.Count &&
                Facilities.Count > 0)
                _isSelected = true;
            else if (Facilities.Where(a => a.IsSelected).Any() && IsSelected != null)
                IsSelected = null;
            else if (!Facilities.Where(a => a.IsSelected).Any())
                _isSelected = false;
            

            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(Description));
        }
    }
}
