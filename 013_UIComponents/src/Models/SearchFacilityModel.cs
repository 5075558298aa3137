/*
 * Counts selected facilities for a search view. The constructor keeps the caller's list and
 * subscribes to each facility's PropertyChanged, so any change to a facility re-raises
 * Description.
 */
using System.Collections.Generic;
using System.Linq;

namespace UIComponents.Models
{
    using DataModels;

    public class SearchFacilityModel : ModelBase
    {
        public List<ActiveDataSet_Facility> Facilities { get; } = new List<ActiveDataSet_Facility>();
        public SearchFacilityModel(List<ActiveDataSet_Facility> activeDataSet_Facilities)
        {
            // Keeps the caller's list itself; facilities added to it later are counted but not
            // subscribed.
            Facilities = activeDataSet_Facilities;
            foreach (var facility in activeDataSet_Facilities)
            {
                facility.PropertyChanged += Facility_PropertyChanged;
            }
        }

        private void Facility_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Description));
        }

        /// <summary>
        /// For example, "3 out of 10 Facilities selected".
        /// </summary>
        public string Description => $"{Facilities.Where(a => a.IsSelected).Count()} out of {Facilities.Count} Facilities selected";
    }
}
