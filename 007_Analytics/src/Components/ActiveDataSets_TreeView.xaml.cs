/*
 * Shows facility rows as a tree of regions, then councils, then facilities, and keeps that tree in
 * step with a collection of Dataset objects. Setting ItemsSource rebuilds the whole tree from
 * scratch into a new collection. Setting Datasets attaches handlers that react when a dataset
 * leaves the collection or its UnLoaded flag turns true. In either case the matching facility is
 * removed from the tree, and any council or region left empty by that removal is removed as well.
 */
#pragma warning disable CC0022 // Should dispose object
#pragma warning restore CC0022 // Should dispose object

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIComponents.Models;

namespace Analytics.Components
{
    /// <summary>
    /// Interaction logic for ActiveDataSets_TreeView.xaml
    /// </summary>
    public partial class ActiveDataSets_TreeView : UserControl
    {
        /// <summary>
        ///     Identifies the Datasets dependency property.
        /// </summary>
        public static readonly DependencyProperty DatasetsProperty
            = DependencyProperty.Register(nameof(Datasets),
                typeof(ObservableCollection<Dataset>), typeof(ActiveDataSets_TreeView),
                new FrameworkPropertyMetadata(new ObservableCollection<Dataset>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDatasetsChanged));

        private static void OnDatasetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ActiveDataSets_TreeView).ListenCollectionChanged();
        }

        /// <summary>
        /// Listens for removals from the collection, and for PropertyChanged on each dataset it
        /// holds at this moment; datasets added afterwards get no PropertyChanged handler from
        /// here.
        /// </summary>
        private void ListenCollectionChanged()
        {
            Datasets.CollectionChanged += Datasets_CollectionChanged;

            foreach (var dataset in Datasets) dataset.PropertyChanged += Dataset_PropertyChanged;
        }

        private void Dataset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var dataset = sender as Dataset;
            if (e.PropertyName == nameof(dataset.UnLoaded))
                if (dataset.UnLoaded)
                    RemoveDataSet(dataset);
        }

        /// <summary>
        /// Walks down the tree by name, first region, then council, then facility. If any level has
        /// no match, First throws and the catch leaves the tree unchanged.
        /// </summary>
        private void RemoveDataSet(Dataset dataset)
        {
            try
            {
                var hierarchicalView = treeView.ItemsSource as ObservableCollection<ActiveDataSet_Region>;

                var region = hierarchicalView.Where(a => a.RegionName == dataset.FacilityLocationInfo.HFRFacilityInfo.Region).First();
                var council = region.Councils.Where(a => a.CouncilName == dataset.FacilityLocationInfo.HFRFacilityInfo.Council).First();
                var lstFacilityCol = council.Facilities;
                var facility = lstFacilityCol.Where(a => a.FacilityName == dataset.FacilityLocationInfo.HFRFacilityInfo.FacilityFullName).First();
                lstFacilityCol.Remove(facility);
                // Pruning runs bottom-up, and the order matters. The council is checked before the
                // region, so removing the last facility of the last council also removes the
                // region. Example: a region with one council holding one facility ends with no
                // node at all.
                if (council.Facilities.Count == 0)
                    region.Councils.Remove(council);
                if (region.Councils.Count == 0)
                    hierarchicalView.Remove(region);
            }
            catch
            {
            }
        }

        private void Datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                {
                    var dataset = item as Dataset;
                    RemoveDataSet(dataset);
                }
        }

        public ObservableCollection<Dataset>
            Datasets
        {
            get => GetValue(DatasetsProperty) as ObservableCollection<Dataset>;
            set => SetValue(DatasetsProperty, value);
        }

        /// <summary>
        ///     Identifies the ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register(nameof(ItemsSource),
                typeof(FacilitiesSmartCollection), typeof(ActiveDataSets_TreeView),
                new FrameworkPropertyMetadata(new FacilitiesSmartCollection(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnItemsSourceChanged));

        /// <summary>
        /// Builds a fresh tree on each change rather than editing the old one, so nodes for regions
        /// or councils that no longer have facilities do not survive.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var clearCollection = new ObservableCollection<ActiveDataSet_Region>();
            var control = d as ActiveDataSets_TreeView;
            // The value is read through IList<ActiveDataSet_Facility>; when it is null or not such
            // a list, newValue is null and the tree is shown empty.
            var newValue = e.NewValue as IList<ActiveDataSet_Facility>;

            // Rebuild treeview
            if (newValue != null)
                foreach (var flatModel in (newValue as IList<ActiveDataSet_Facility>))
                {
                    var tr = flatModel as ActiveDataSet_Facility;
                    var treeView = clearCollection;

                    // Traverse three, add as needed
                    var regionName = tr.Dataset.FacilityLocationInfo?.HFRFacilityInfo?.Region ?? "Empty Region";
                    var region = treeView.Where(a => a.RegionName == regionName).FirstOrDefault();
                    if (region == null)
                    {
                        region = new ActiveDataSet_Region { RegionName = regionName };
                        treeView.Add(region);
                    }

                    var councilName = tr.Dataset.FacilityLocationInfo?.HFRFacilityInfo?.Council ?? "Empty Council";
                    var council = region.Councils.Where(a => a.CouncilName == councilName).FirstOrDefault();
                    if (council == null)
                    {
                        council = new ActiveDataSet_Council { Region = region, CouncilName = councilName };
                        region.Councils.Add(council);
                    }
                    // Sets the back-link from the facility to its council; the flat view's
                    // RemoveDataSet reads Council.CouncilName and Council.Region.RegionName
                    // through this link.
                    tr.Council = council;

                    council.Facilities.Add(tr);
                }

            // Swapping in the new collection replaces the whole tree at once, and RemoveDataSet
            // later works on this same collection.
            control.treeView.ItemsSource = clearCollection;
        }

        public FacilitiesSmartCollection
            ItemsSource
        {
            get => (FacilitiesSmartCollection)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ActiveDataSets_TreeView()
        {
            InitializeComponent();
        }
    }
}
