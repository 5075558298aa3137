/*
 * Manages a list of datasets in a grid. The user can filter the grid by name, council or region,
 * and can delete, unlink, re-link, add or replace datasets. The constructor subscribes to each
 * dataset's PropertyChanged event, so the unlinked count and two selection-driven visibilities are
 * recomputed whenever a dataset reports a change. Deletions remove items from the list the caller
 * passed in, then call the search handler again to rebuild the grid. The counts and visibilities
 * are dependency properties on the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UIComponents;
using System.ComponentModel;
using System.Windows.Controls;
using UIComponents.Models;
using UIComponents.Components;
using UIComponents.HelperClasses;

namespace Analytics.Components {
    public partial class dlgManageDataSets : Window {
        #region Fields

        /// <summary>
        /// This is the caller's list itself, not a copy, so deletions here also remove entries from
        /// the caller's collection.
        /// </summary>
        private IList<Dataset> _activeDataSet_Facilities;
        private MainWindow _mainWindow;
        /// <summary>
        /// Number of datasets in the list, defaulting to 0; set in the constructor and after each
        /// deletion.
        /// </summary>
        public static readonly DependencyProperty TotalDataSetsProperty =
       DependencyProperty.Register("TotalDataSets", typeof(int), typeof(dlgManageDataSets),
       new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender,
       new PropertyChangedCallback(OnTotalDataSetsChanged)));
        private static void OnTotalDataSetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public int TotalDataSets {
            get { return (int)GetValue(TotalDataSetsProperty); }
            set { SetValue(TotalDataSetsProperty, value); }
        }

        /// <summary>
        /// Number of datasets with UnLoaded set; recounted on every dataset property change, and
        /// set to 0 when all datasets are replaced.
        /// </summary>
        public static readonly DependencyProperty UnlinkedDataSetsProperty =
       DependencyProperty.Register("UnlinkedDataSets", typeof(int), typeof(dlgManageDataSets),
       new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender,
       new PropertyChangedCallback(OnUnlinkedDataSetsChanged)));
        private static void OnUnlinkedDataSetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public int UnlinkedDataSets {
            get { return (int)GetValue(UnlinkedDataSetsProperty); }
            set { SetValue(UnlinkedDataSetsProperty, value); }
        }

        /// <summary>
        /// Visible when at least one dataset is selected, otherwise Collapsed; computed in
        /// RefreshSelectedDatasets.
        /// </summary>
        public static readonly DependencyProperty DataSetSelectedProperty =
DependencyProperty.Register("DataSetSelected", typeof(Visibility), typeof(dlgManageDataSets),
new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsRender,
new PropertyChangedCallback(OnDataSetSelectedChanged)));
        private static void OnDataSetSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public Visibility DataSetSelected {
            get { return (Visibility)GetValue(DataSetSelectedProperty); }
            set { SetValue(DataSetSelectedProperty, value); }
        }

        /// <summary>
        /// Visible only when some selected dataset is still linked, that is, not UnLoaded.
        /// </summary>
        public static readonly DependencyProperty UnlinkDataSetSelectedProperty =
    DependencyProperty.Register("UnlinkDataSetSelected", typeof(Visibility), typeof(dlgManageDataSets),
    new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsRender,
    new PropertyChangedCallback(OnUnlinkDataSetSelectedChanged)));
        private static void OnUnlinkDataSetSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public Visibility UnlinkDataSetSelected {
            get { return (Visibility)GetValue(UnlinkDataSetSelectedProperty); }
            set { SetValue(UnlinkDataSetSelectedProperty, value); }
        }

        #endregion

        public dlgManageDataSets(IList<Dataset> activeDataSet_Facilities, MainWindow mainWindow) {
            InitializeComponent();

            this._mainWindow = mainWindow;
            this._activeDataSet_Facilities = activeDataSet_Facilities;
            // The grid first shows the list in its given order; only the search handler sorts by
            // facility name.
            this.facilitiesGrid.ItemsSource = _activeDataSet_Facilities;
            this.TotalDataSets = _activeDataSet_Facilities.Count;
            this.UnlinkedDataSets = _activeDataSet_Facilities.Where(a => a.UnLoaded).Count();
            foreach (var item in _activeDataSet_Facilities) {
                // The counts and visibilities stay current only for changes a dataset reports
                // through PropertyChanged; deletions update TotalDataSets by hand.
                item.PropertyChanged += Dataset_PropertyChanged;
            }
        }

        /// <summary>
        /// Two selected datasets that are both unlinked give DataSetSelected Visible but
        /// UnlinkDataSetSelected Collapsed, because the second test also requires !UnLoaded.
        /// </summary>
        private void RefreshSelectedDatasets() {
            this.DataSetSelected = _activeDataSet_Facilities.Where(a => a.Selected).Any() ? Visibility.Visible : Visibility.Collapsed;
            this.UnlinkDataSetSelected = _activeDataSet_Facilities.Where(a => a.Selected && !a.UnLoaded).Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The event args are not checked, so any property change on any dataset triggers a recount
        /// over the whole list.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.UnlinkedDataSets = _activeDataSet_Facilities.Where(a => a.UnLoaded).Count(); ;

            RefreshSelectedDatasets();
        }

        #region Events

        /// <summary>
        /// Rebuilds the grid from the full list as a new sorted List. It is also called directly
        /// with null args after deletions, to refresh the grid under the current filter.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e) {
            if (!string.IsNullOrWhiteSpace(txtSearch.Text)) {
                facilitiesGrid.ItemsSource = _activeDataSet_Facilities.Where(a => a.FacilityName.ToLower().Contains(txtSearch.Text.ToLower()) ||
                (a.FacilityLocationInfo?.HFRFacilityInfo != null && a.FacilityLocationInfo.HFRFacilityInfo.Council.ToLower().Contains(txtSearch.Text.ToLower())) ||
                (a.FacilityLocationInfo?.HFRFacilityInfo != null && a.FacilityLocationInfo.HFRFacilityInfo.Region.ToLower().Contains(txtSearch.Text.ToLower())))
                    .OrderBy(a => a.FacilityName).ToList();
            }
            else {
                facilitiesGrid.ItemsSource = _activeDataSet_Facilities.OrderBy(a => a.FacilityName).ToList();
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void btnDeleteDataSet_Click(object sender, RoutedEventArgs e) {
            var obj = facilitiesGrid.SelectedItem as Dataset;
            if (MessageBox.Show("Are you sure you want to delete " + obj.ToString(), "Delete Dataset", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                obj.Delete();
                _activeDataSet_Facilities.Remove(obj);
                this.TotalDataSets = _activeDataSet_Facilities.Count;
                // Reapplies the current filter so the grid drops the deleted entry.
                txtSearch_TextChanged(txtSearch, null);

            }
        }

        private void btnUnloadDataSet_Click(object sender, RoutedEventArgs e) {
            var obj = facilitiesGrid.SelectedItem as Dataset;

            // The prompt wording follows the current state: a linked dataset asks to unlink, an
            // unlinked one asks to re-link.
            var mess = "unlink";
            if (obj.UnLoaded) {
                mess = "re-link";
            }

            if (MessageBox.Show("Are you sure you want to " + mess + " " + obj.ToString(), "Unload Dataset", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                // Setting UnLoaded after UnLink or ReLink keeps the flag matching the link state
                // that the counts read.
                if (!obj.UnLoaded) {
                    obj.UnLink();
                    obj.UnLoaded = true;
                }
                else {
                    obj.ReLink();
                    obj.UnLoaded = false;
                }

            }

        }

        private void btnAddDataSets_Click(object sender, RoutedEventArgs e) {
            // The linking window receives this dialog's list as ExistingDataSets and is shown
            // modally.
            var wdw = new LinkingTELBEZO2Datasets(GenericTools.GetExportForAnalysisLocatorConfig(), _mainWindow, string.Empty) {
                ExistingDataSets = _activeDataSet_Facilities
            };
            wdw.ShowDialog();
        }

        private void btnReplaceDataSets_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("Are you sure you want to Replace datasets", "Replace Dataset", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                // Takes the first dataset, deletes and removes it, then queries again, until the
                // list is empty; a foreach over the list would throw once an item is removed. With
                // three datasets the loop runs three times and ends when FirstOrDefault returns
                // null.
                var ds = _activeDataSet_Facilities.FirstOrDefault();
                while (ds != null) {
                    ds.Delete();
                    _activeDataSet_Facilities.Remove(ds);
                    ds = _activeDataSet_Facilities.FirstOrDefault();
                    this.TotalDataSets = _activeDataSet_Facilities.Count;
                    this.UnlinkedDataSets = 0;
                }

                // The linking window opens without ExistingDataSets, after the list has been
                // emptied.
                var wdw = new LinkingTELBEZO2Datasets(GenericTools.GetExportForAnalysisLocatorConfig(), _mainWindow, string.Empty);
                wdw.ShowDialog();
            }
        }

        /// <summary>
        /// Sets Selected on every dataset, not only those shown by the current filter.
        /// </summary>
        private void chkSelect_All_Checked(object sender, RoutedEventArgs e) {
            foreach (var item in _activeDataSet_Facilities) {
                item.Selected = true;
            }
        }

        private void chkSelect_All_UnChecked(object sender, RoutedEventArgs e) {
            foreach (var item in _activeDataSet_Facilities) {
                item.Selected = false;
            }
        }

        /// <summary>
        /// Only datasets that are both selected and still linked are unlinked; already unlinked
        /// ones are skipped, so UnLink is not called on them again.
        /// </summary>
        private void btnUnlinkSelected_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("Are you sure you want to unlink selected datasets", "Unlick Dataset", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                foreach (var item in _activeDataSet_Facilities) {
                    if (!item.UnLoaded) {
                        if (item.Selected) {
                            item.UnLink();
                            item.UnLoaded = true; ;
                        }
                    }

                }

            }

        }

        private void btnDeleteSelected_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("Are you sure you want to delete selected datasets", "Delete Dataset", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                // Uses the same remove-and-requery loop as replace, limited to selected datasets,
                // and updates TotalDataSets on each pass.
                var ds = _activeDataSet_Facilities.Where(a => a.Selected).FirstOrDefault();
                while (ds != null) {
                    ds.Delete();
                    _activeDataSet_Facilities.Remove(ds);
                    ds = _activeDataSet_Facilities.Where(a => a.Selected).FirstOrDefault();
                    this.TotalDataSets = _activeDataSet_Facilities.Count;
                }
                // After the loop no selected dataset remains, so both visibilities are recomputed
                // before the grid is refreshed.
                RefreshSelectedDatasets();
                txtSearch_TextChanged(txtSearch, null);
            }

        }
        #endregion
    }
}
