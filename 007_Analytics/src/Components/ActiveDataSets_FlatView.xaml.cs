/*
 * Keeps a flat, name-sorted list of facility rows in lstActiveDatasets2 in step with a collection
 * of Dataset objects. Setting ItemsSource copies the incoming rows into a new sorted
 * ObservableCollection that the list displays. Setting Datasets attaches handlers to that
 * collection and to each dataset in it. Whenever a dataset is removed from the collection, or its
 * UnLoaded flag turns true, the row with the same council, region and facility name is removed
 * from the displayed copy.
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
    /// Interaction logic for ActiveDataSets_FlatView.xaml
    /// </summary>
    public partial class ActiveDataSets_FlatView : UserControl
    {
        /// <summary>
        ///     Identifies the Datasets dependency property.
        /// </summary>
        public static readonly DependencyProperty DatasetsProperty
            = DependencyProperty.Register(nameof(Datasets),
                typeof(ObservableCollection<Dataset>), typeof(ActiveDataSets_FlatView),
                new FrameworkPropertyMetadata(new ObservableCollection<Dataset>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDatasetsChanged));

        /// <summary>
        /// Runs only when Datasets is given a new value, not for the default collection from the
        /// metadata, and each call attaches handlers to the newly assigned collection.
        /// </summary>
        private static void OnDatasetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ActiveDataSets_FlatView).ListenCollectionChanged();
        }

        public ObservableCollection<Dataset>
            Datasets
        {
            get => GetValue(DatasetsProperty) as ObservableCollection<Dataset>;
            set => SetValue(DatasetsProperty, value);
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

        /// <summary>
        /// Acts only when UnLoaded changes to true; other property changes, and UnLoaded turning
        /// false, leave the list alone.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var dataset = sender as Dataset;
            if (e.PropertyName == nameof(dataset.UnLoaded))
                if (dataset.UnLoaded)
                    RemoveDataSet(dataset);
        }

        private void RemoveDataSet(Dataset dataset)
        {
            try
            {
                // The displayed list is the sorted copy made in OnItemsSourceChanged, so rows are
                // removed from that copy and the caller's ItemsSource list keeps them.
                var sourceCol = lstActiveDatasets2.ItemsSource as ObservableCollection<ActiveDataSet_Facility>;
                // A row matches when its council name, its council's region name and its facility
                // name all equal the dataset's location info; First takes the first such row, and
                // when none exists it throws and the catch leaves the list as it was.
                var collectionDataSet = sourceCol.Where(a => a.Council.CouncilName == dataset.FacilityLocationInfo.HFRFacilityInfo.Council
                                                             && a.Council.Region.RegionName == dataset.FacilityLocationInfo.HFRFacilityInfo.Region
                                                             && a.FacilityName == dataset.FacilityLocationInfo.HFRFacilityInfo.FacilityFullName).First();

                sourceCol.Remove(collectionDataSet);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only notifications carrying OldItems are handled, and the row of each old dataset is
        /// removed; additions and a Reset carry no OldItems and change nothing here.
        /// </summary>
        private void Datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                {
                    var dataset = item as Dataset;
                    RemoveDataSet(dataset);
                }
        }

        /// <summary>
        ///     Identifies the ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register(nameof(ItemsSource),
                typeof(IList<ActiveDataSet_Facility>), typeof(ActiveDataSets_FlatView),
                new FrameworkPropertyMetadata(new List<ActiveDataSet_Facility>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnItemsSourceChanged));

        /// <summary>
        /// Copies the new list into an ObservableCollection sorted by FacilityName, so later
        /// removals show up in the view; a null value gives an empty list. Example: rows named "B",
        /// "A" are shown as "A", "B".
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ActiveDataSets_FlatView;
            var newValue = e.NewValue as IList<ActiveDataSet_Facility>;

            control.lstActiveDatasets2.ItemsSource =
                new ObservableCollection<ActiveDataSet_Facility>((newValue ?? Enumerable.Empty<ActiveDataSet_Facility>()).OrderBy(a => a.FacilityName));
        }

        public IList<ActiveDataSet_Facility>
            ItemsSource
        {
            get => (IList<ActiveDataSet_Facility>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ActiveDataSets_FlatView()
        {
            InitializeComponent();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
