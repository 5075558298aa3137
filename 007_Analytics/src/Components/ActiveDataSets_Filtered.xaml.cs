/*
 * Shows a filtered view of facility entries: whatever list is assigned to ItemsSource is kept
 * whole, and lstActiveDatasets2 displays a rebuilt collection of only the entries whose IsSelected
 * is true. Any property change on an entry triggers that rebuild. Separately, the Datasets
 * collection is watched, and when a dataset is removed from it or its UnLoaded turns true, the
 * displayed entry whose FacilityName equals that dataset's facility full name is taken out of the
 * current view.
 */
using Analytics.Service;
using DataModels;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Analytics.Components
{
    /// <summary>
    /// Interaction logic for ActiveDataSets_Filtered.xaml
    /// </summary>
    public partial class ActiveDataSets_Filtered : UserControl
    {
        #region Regions

        /// <summary>
        /// A region for data dependency properties.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.Dataset> Datasets
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.Dataset>)GetValue(DatasetsProperty); }
            set { SetValue(DatasetsProperty, value); }
        }

        /// <summary>
        /// The default collection does not raise OnDatasetsChanged, so handlers are hooked only
        /// once Datasets is assigned a value.
        /// </summary>
        public static readonly DependencyProperty DatasetsProperty =
            DependencyProperty.Register("Datasets", typeof(System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.Dataset>), typeof(ActiveDataSets_Filtered),  new FrameworkPropertyMetadata(new System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.Dataset>(),
          FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnDatasetsChanged)));

        /// <summary>
        /// A region for event handlers.
        /// </summary> 
        

        private static void OnDatasetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ActiveDataSets_Filtered).ListenCollectionChanged();

        }

        /// <summary>
        /// Subscribes to removals from the collection and to property changes on the datasets
        /// present at this moment.
        /// </summary>
        private void ListenCollectionChanged()
        {
            Datasets.CollectionChanged += Datasets_CollectionChanged;

            foreach (var dataset in Datasets)
            {
                dataset.PropertyChanged += Dataset_PropertyChanged1;
            }
        }

        private void Dataset_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
            var dataset = sender as UIComponents.Models.Dataset;

            // Acts only when UnLoaded changes to true; a change back to false leaves the view as
            // it is.
            if (e.PropertyName == "UnLoaded" && dataset.UnLoaded)
            {
                RemoveDataSet(dataset);
            }
        }

        /// <summary>
        /// Edits only the collection currently bound to the list box, not the full list held in
        /// _activeDataSet_Facilities. Any exception is swallowed, for example when the bound source
        /// is not an ObservableCollection and active_datasets is null.
        /// </summary>
        private void RemoveDataSet(UIComponents.Models.Dataset dataset)
        {
            try
            {
                var active_datasets = lstActiveDatasets2.ItemsSource as System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.ActiveDataSet_Facility>;
                // With FirstOrDefault, when two entries share a name, only the first one is
                // removed.
                var dataset_facility = active_datasets.Where(a => a.FacilityName == dataset.FacilityLocationInfo.HFRFacilityInfo.FacilityFullName).FirstOrDefault();
                if (dataset_facility != null)
                {
                    active_datasets.Remove(dataset_facility);
                }

            }
            catch 
            {
               
            }
        }

        private void Datasets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only removed items are handled. Additions are ignored, and a Reset, such as
            // ObservableCollection.Clear raises, has null OldItems, so it removes nothing.
            if (e.OldItems != null)
            {
                foreach (var removed_item in e.OldItems)
                {
                    var dataset = removed_item as UIComponents.Models.Dataset;
                    RemoveDataSet(dataset);
                }
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ActiveDataSets_Filtered;

            var dataset_facility_list = e.NewValue as IList<UIComponents.Models.ActiveDataSet_Facility>;
            control._activeDataSet_Facilities = dataset_facility_list ?? new List<UIComponents.Models.ActiveDataSet_Facility>();
            // A null or non-IList ItemsSource is treated as an empty list; every new list gets handlers
            // attached without detaching them from the previous list.
            foreach (var item in control._activeDataSet_Facilities)
            {
                // Any property change on an entry reruns the filter, not just a change to
                // IsSelected.
                item.PropertyChanged += control.Dataset_PropertyChanged;
            }

            control.FilterSelected();
        }

        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterSelected();
        }

        /// <summary>
        /// Each call replaces the bound source with a new collection. For example, with three
        /// entries whose IsSelected values are true, false and true, the list box shows the first
        /// and third in their original order.
        /// </summary>
        private void FilterSelected()
        {
            lstActiveDatasets2.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<UIComponents.Models.ActiveDataSet_Facility>( _activeDataSet_Facilities.Where(a => a.IsSelected).ToList());
        }

        public IList<UIComponents.Models.ActiveDataSet_Facility> ItemsSource
        {
            get { return (IList<UIComponents.Models.ActiveDataSet_Facility>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList<UIComponents.Models.ActiveDataSet_Facility>), typeof(ActiveDataSets_Filtered),  new FrameworkPropertyMetadata(new List<UIComponents.Models.ActiveDataSet_Facility>(),
          FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnItemsSourceChanged)));

        /// <summary>
        /// Holds the full, unfiltered list. It stays null until ItemsSource is first set to a
        /// non-default value.
        /// </summary>
        private IList<UIComponents.Models.ActiveDataSet_Facility> _activeDataSet_Facilities;
        #endregion Regions

        #region Methods

        #region Public
        /// <summary>
        /// Nothing is filtered here. The list box content comes from the XAML until ItemsSource
        /// changes.
        /// </summary>
        public ActiveDataSets_Filtered()
        {
            InitializeComponent();
        }
        #endregion Public

        #region Protected
        #endregion Protected

        #region Private
        #endregion Private

        #endregion Methods

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
