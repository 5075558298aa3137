/*
 * Shows a modal grid of facilities sorted by facility name, narrowing it as the user types. The
 * constructor keeps the full list and shows a sorted copy. Each text change rebuilds the grid from
 * that full list, so clearing the box brings back every facility. Closing sets DialogResult to
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UIComponents.Models;

namespace Analytics.Components {
    /// <summary>
    /// Interaction logic for dlgFacilitySearch.xaml
    /// </summary>
    public partial class dlgFacilitySearch : Window {
        /// <summary>
        /// Full unfiltered list; every search filters this list, never the grid's current contents.
        /// </summary>
        List<ActiveDataSet_Facility> _activeDataSet_Facilities;

        public dlgFacilitySearch(List<ActiveDataSet_Facility> activeDataSet_Facilities) {
            InitializeComponent();
            this.DataContext = new SearchFacilityModel(activeDataSet_Facilities);
            this._activeDataSet_Facilities = activeDataSet_Facilities;
            this.facilitiesGrid.ItemsSource = activeDataSet_Facilities.OrderBy(a=>a.FacilityName).ToList();
        }
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e) {
            if (!string.IsNullOrWhiteSpace(txtSearch.Text)) {
                // Case-insensitive substring match on facility name, or on council or region when
                // the dataset's HFR facility info exists; typing "ab" matches a facility whose
                // region is "Abc".
                facilitiesGrid.ItemsSource = _activeDataSet_Facilities.Where(a => a.FacilityName.ToLower().Contains(txtSearch.Text.ToLower()) ||
                (a.Dataset?.FacilityLocationInfo?.HFRFacilityInfo != null && a.Dataset.FacilityLocationInfo.HFRFacilityInfo.Council.ToLower().Contains(txtSearch.Text.ToLower())) ||
                (a.Dataset?.FacilityLocationInfo?.HFRFacilityInfo != null && a.Dataset.FacilityLocationInfo.HFRFacilityInfo.Region.ToLower().Contains(txtSearch.Text.ToLower())))
                    .OrderBy(a => a.FacilityName).ToList();
            }
            else {
                facilitiesGrid.ItemsSource = _activeDataSet_Facilities.OrderBy(a => a.FacilityName).ToList();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }
    }
}
