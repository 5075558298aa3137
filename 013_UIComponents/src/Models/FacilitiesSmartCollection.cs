/*
 * An observable collection of ActiveDataSet_Facility items with no added members.
 */
using System.Collections.ObjectModel;

namespace UIComponents.Models
{
    public class FacilitiesSmartCollection:ObservableCollection<ActiveDataSet_Facility>
    {
    }
}
