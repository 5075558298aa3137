/*
 * Represents a selectable facility leaf. Each IsSelected assignment, even of an unchanged value,
 * raises its own change and then asks the council and the consolidated group, whichever are set,
 * to recompute their state.
 */
using DataModels;

namespace UIComponents.Models
{
    public class ActiveDataSet_Facility : ModelBase
    {
        public ActiveDataSet_Council Council { get; set; }
        public ActiveDataSet_Consolidated ActiveDataSet_Consolidated { get; set; }
        public string FacilityName { get; set; }
        public Dataset Dataset { get; set; }

        private bool _isSelected = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                if (Council != null)
                    Council.OnFacilitySelectionChanged();
                if (ActiveDataSet_Consolidated != null)
                    ActiveDataSet_Consolidated.OnFacilitySelectionChanged();
            }
        }
    }
}
