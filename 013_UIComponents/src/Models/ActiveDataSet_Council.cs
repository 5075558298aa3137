/*
 * Holds tri-state selection of a council's facilities, between ActiveDataSet_Facility and
 * ActiveDataSet_Region: facilities report their changes here, and each IsSelected assignment
 * reports on to the region.
 */
using System.Linq;

namespace UIComponents.Models
{
    using DataModels;

    public class ActiveDataSet_Council : ModelBase
    {
        public ActiveDataSet_Region Region { get; set; }
        public FacilitiesSmartCollection Facilities { get; } = new FacilitiesSmartCollection();
        public string CouncilName { get; set; }

        public void OnFacilitySelectionChanged()
        {
            // Selected
            if (Facilities.Where(a => a.IsSelected).Count() == Facilities.Count)
                _isSelected = true;
            else if (Facilities.Where(a => a.IsSelected).Any() && IsSelected != null)
                IsSelected = null;
            else if (!Facilities.Where(a => a.IsSelected).Any())
                _isSelected = false;

            OnPropertyChanged(nameof(IsSelected));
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
                    if (value != null)
                        facility.IsSelected = (bool)value;
                }

                OnPropertyChanged(nameof(IsSelected));

                if (Region != null) Region.OnCountrySelectionChanged();
            }
        }
    }
}
