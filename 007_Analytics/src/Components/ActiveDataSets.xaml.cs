/*
 * A WPF user control that lists loaded datasets as facilities in a flat list, a grouped tree or a
 * filtered list, and shows conversion progress when conversion event files appear. Assigning
 * ItemsSource subscribes to the list and to each dataset. PopulateInternalCollections then wraps
 * each loaded dataset in an ActiveDataSet_Facility, sorts the wrappers and makes a shared
 * ActiveDataSet_Consolidated the DataContext. Additions, resets and datasets becoming loaded
 * rebuild these collections, while removals drop only the matching wrapper. MainActualHeight and
 * IsIntantQuery together set the MaxHeight of the child lists, and a file system watcher on the
 * conversion events folder reveals the conversion tab.
 */
using UIComponents;
using UIComponents.HelperClasses;
using UIComponents.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using UIComponents.HelperClasses.Analytics;

namespace Analytics.Components
{
    /// <summary>
    /// Interaction logic for ActiveDataSets.xaml
    /// </summary>
    public partial class ActiveDataSets : UserControl
    {
        /// <summary>
        /// Created in the constructor; FileSystemWatcher raises its events on a thread pool thread,
        /// which is why the handler goes through the Dispatcher.
        /// </summary>
        private FileSystemWatcher _fileSystemWatcher;

        /// <summary>
        /// Null until the first non-null ItemsSource is assigned, and replaced by a new instance on
        /// every rebuild, so SelectedItems and the search dialog always read the latest one.
        /// </summary>
        FacilitiesSmartCollection activeDataSet_Facilities;
        public object SelectedItem { get; set; }
        /// <summary>
        /// Builds a new list on each read, holding the datasets of checked wrappers in the
        /// wrappers' sorted order.
        /// </summary>
        public List<Dataset> SelectedItems
        {
            get
            {
                return activeDataSet_Facilities.Where(a => a.IsSelected).Select(x => x.Dataset).ToList();
            }

        }

        #region State Management

        /// <summary>
        /// Both property callbacks call this, so a change to either the height or the mode
        /// reapplies all four limits. With a height of zero or less (the default 0), instant query
        /// mode fixes every limit at 300 and other mode leaves them as they are.
        /// </summary>
        private void UpdateChildrenMaxHeight()
        {
            if (MainActualHeight <= 0)
            {
                if (IsIntantQuery)
                {
                    activeDataSets_FlatView.lstActiveDatasets2.MaxHeight = 300;
                    activeDataSets_TreeView.treeView.MaxHeight = 300;
                    activeDataSets_Filtered.lstActiveDatasets2.MaxHeight = 300;
                    conversionProgress.facilitiesGrid.MaxHeight = 300;
                }
                return;
            }
            // Outside instant query mode the lists keep 50 units for the header row. For example,
            // a height of 400 gives lists 350 and the conversion grid (400 - 25) * 2 = 750. A
            // height too small for that gives 0, as MaxHeight takes no negative value.
            if (!IsIntantQuery)
            {
                activeDataSets_FlatView.lstActiveDatasets2.MaxHeight = Math.Max(0, MainActualHeight - 50);
                activeDataSets_TreeView.treeView.MaxHeight = Math.Max(0, MainActualHeight - 50);
                activeDataSets_Filtered.lstActiveDatasets2.MaxHeight = Math.Max(0, MainActualHeight - 50);
                conversionProgress.facilitiesGrid.MaxHeight = Math.Max(0, (MainActualHeight - 25) * 2);
            }
            else
            {
                // In instant query mode all four limits use the doubled formula, e.g. a height of
                // 200 gives (200 - 25) * 2 = 350.
                activeDataSets_FlatView.lstActiveDatasets2.MaxHeight = Math.Max(0, (MainActualHeight - 25) * 2);
                activeDataSets_TreeView.treeView.MaxHeight = Math.Max(0, (MainActualHeight - 25) * 2);
                activeDataSets_Filtered.lstActiveDatasets2.MaxHeight = Math.Max(0, (MainActualHeight - 25) * 2);
                conversionProgress.facilitiesGrid.MaxHeight = Math.Max(0, (MainActualHeight - 25) * 2);
            }
        }

        public static readonly DependencyProperty MainActualHeightProperty = DependencyProperty.Register(
            "MainActualHeight", typeof(Double), typeof(ActiveDataSets),
            new FrameworkPropertyMetadata(double.Parse("0"), FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(MainActualHeighChanged)));
        private static void MainActualHeighChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is the control whose property changed, so the limits are recomputed from its own
            // current values.
            var _this = d as Analytics.Components.ActiveDataSets;
            _this.UpdateChildrenMaxHeight();
        }
        public double MainActualHeight
        {
            get { return (double)GetValue(MainActualHeightProperty); }
            set { SetValue(MainActualHeightProperty, value); }
        }

        public static readonly DependencyProperty IsIntantQueryProperty = DependencyProperty.Register(
            "IsIntantQuery", typeof(Boolean), typeof(ActiveDataSets),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(IsIntantQueryChanged)));
        private static void IsIntantQueryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = d as Analytics.Components.ActiveDataSets;
            _this.UpdateChildrenMaxHeight();
        }
        public bool IsIntantQuery
        {
            get { return (bool)GetValue(IsIntantQueryProperty); }
            set { SetValue(IsIntantQueryProperty, value); }
        }

        public static readonly DependencyProperty DataSetCountProperty = DependencyProperty.Register(
            "DataSetCount", typeof(Int32), typeof(ActiveDataSets),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(DataSetCountChanged)));
        private static void DataSetCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public int DataSetCount
        {
            get { return (int)GetValue(DataSetCountProperty); }
            set { SetValue(DataSetCountProperty, value); }
        }

        #endregion

        /// <summary>
        /// The default collection instance is shared by every control that never sets ItemsSource,
        /// and since the default raises no change callback, no internal collections are built until
        /// a list is assigned.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register
            (
                "ItemsSource",
                typeof(ObservableCollection<Dataset>),
                typeof(ActiveDataSets),
                new FrameworkPropertyMetadata(new ObservableCollection<Dataset>(), FrameworkPropertyMetadataOptions.AffectsRender, OnItemsSourceChanged)
            );
        public ObservableCollection<Dataset> ItemsSource
        {
            get
            {
                return (ObservableCollection<Dataset>)GetValue(ItemsSourceProperty);
            }
            set
            {

                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Points the bound views at the collection just rebuilt, so after each rebuild they show
        /// the new wrappers instead of the old instance.
        /// </summary>
        void SearchFacilities(string phrase)
        {
            InternalItemsSource = activeDataSet_Facilities;
        }



        /// <summary>
        /// When a new list is assigned, this subscribes to its changes, rebuilds the facility
        /// collections, and picks a view. Ten or fewer loaded datasets show the flat view, eleven
        /// or more the grouped view. A null list, as a binding may pass on the way to the next one,
        /// leaves the current collections as they are.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue;
            var items = e.NewValue as IList<Dataset>;
             
            var _this = d as Analytics.Components.ActiveDataSets;
            if (items == null)
                return;
            // Subscribing comes before the rebuild so that changes to the list or its datasets
            // after this point trigger further rebuilds.
            _this.ListenCollectionChanged();
            _this.PopulateInternalCollections();
          
            // Only loaded datasets count: 10 loaded plus 5 unloaded still gives the flat view.
            if (items.Where(a => !a.UnLoaded).Count() <= 10)
            {
                // Setting IsChecked raises Checked only when the value changes, so the explicit
                // Show call is still needed when the button is already checked.
                _this.rdoFlatViewClicked.IsChecked = true;
                _this.ShowFlaView();
            }
            else
            {
                _this.rdoGroupViewClicked.IsChecked = true;
                _this.ShowGroupView();
            }
        }
        /// NB: ensure that the dataset does not contain repitions
        void PopulateInternalCollections()
        {
            // One consolidated object is shared by every wrapper of this rebuild and becomes the
            // DataContext.
            var activeDataSet_Consolidated = new ActiveDataSet_Consolidated();

            this.activeDataSet_Facilities = new FacilitiesSmartCollection();

            // Unloaded datasets are left out; the rest sort by region, then council, then name,
            // and a missing location sorts as an empty string, so such datasets come before any
            // with a region.
            var sortedFacilities = ItemsSource.Where(a => !(a.UnLoaded)).Select(a =>
                    new ActiveDataSet_Facility()
                    {
                        ActiveDataSet_Consolidated = activeDataSet_Consolidated,
                        FacilityName = a.ToString(),
                        Dataset = a,
                        IsSelected = false
                    }
                    ).OrderBy(a => a.Dataset.FacilityLocationInfo?.HFRFacilityInfo?.Region ?? string.Empty)
                    .ThenBy(a => a.Dataset.FacilityLocationInfo?.HFRFacilityInfo?.Council ?? string.Empty)
                    .ThenBy(a => a.Dataset.ToString())
                    .ToList();

            // Both collections receive the same wrapper instances, which lets the removal handler
            // find a wrapper in the consolidated list by reference.
            foreach (var item in new List<ActiveDataSet_Facility>(sortedFacilities))
            {
                this.activeDataSet_Facilities.Add(item);
                activeDataSet_Consolidated.Facilities.Add(item);
            }

            // Child controls that inherit the DataContext switch to the new consolidated object
            // here.
            this.DataContext = activeDataSet_Consolidated;



            // Attached only after filling, so the Add calls above do not reach the handler.
            activeDataSet_Facilities.CollectionChanged += ActiveDataSet_Facilities_CollectionChanged; ;
            SearchFacilities(string.Empty);
        }

        /// <summary>
        /// Keeps the consolidated list in step when a wrapper is removed from
        /// activeDataSet_Facilities, then raises the description change once per event; every other
        /// action is ignored.
        /// </summary>
        private void ActiveDataSet_Facilities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var dataset = DataContext as ActiveDataSet_Consolidated;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ActiveDataSet_Facility oldItem in e.OldItems)
                {
                    if (dataset.Facilities.Contains(oldItem))
                    {
                        dataset.Facilities.Remove(oldItem);
                    }

                }
                dataset.OnDescriptionChanged();
            }
        }

        /// <summary>
        /// Only a dataset turning loaded triggers a rebuild; one turning unloaded is left in the
        /// collections by this handler.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ds = sender as UIComponents.Models.Dataset;
            if (e.PropertyName == "UnLoaded" && !ds.UnLoaded)
            {
                PopulateInternalCollections();
            }
        }

        void ListenCollectionChanged()
        {

            // Each current dataset is also watched so that a change to its UnLoaded flag reaches
            // Dataset_PropertyChanged.
            ItemsSource.CollectionChanged += Datasets_CollectionChanged;
            
            foreach (UIComponents.Models.Dataset ds in ItemsSource)
            {
                ds.PropertyChanged += Dataset_PropertyChanged;
            }
        }

        /// <summary>
        /// Added datasets are watched and, as after a reset or a replace, the collections are
        /// rebuilt. Removed datasets are matched to the wrapper that holds them; one with no
        /// wrapper (an unloaded dataset) throws inside the try and is skipped.
        /// </summary>
        private void Datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace carries NewItems and so takes this branch; Reset has null NewItems, hence
            // the empty array fallback before the rebuild.
            if (e.NewItems != null || e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (Dataset ds in e.NewItems ?? new Dataset[0])
                    ds.PropertyChanged += Dataset_PropertyChanged;
                PopulateInternalCollections();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (var newItem in e.OldItems)
                {
                    try
                    {
                        var ds = newItem as Dataset;
                        var col = activeDataSet_Facilities;
                        // First throws InvalidOperationException when no wrapper holds the
                        // dataset; the empty catch swallows it and moves on to the next item.
                        var item = col
                            .Where(a => a.Dataset == ds)
                            .First();

                        col.Remove(item);
                    }
                    catch
                    {

                    }
                }
            }
        }





        /// <summary>
        /// The collection the child views display; SearchFacilities assigns it after each rebuild.
        /// </summary>
        public static readonly DependencyProperty InternalItemsSourceProperty =
            DependencyProperty.Register
            (
                "InternalItemsSource",
                typeof(FacilitiesSmartCollection),
                typeof(ActiveDataSets),
                new FrameworkPropertyMetadata(new FacilitiesSmartCollection(), FrameworkPropertyMetadataOptions.AffectsRender, OnInternalItemsSourceChanged)
            );
        private static void OnInternalItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public FacilitiesSmartCollection InternalItemsSource
        {
            get
            {
                return (FacilitiesSmartCollection)GetValue(InternalItemsSourceProperty);
            }
            set
            {
                SetValue(InternalItemsSourceProperty, value);
            }
        }

        public void SelectAll()
        {
        }

        public ActiveDataSets()
        {
            InitializeComponent();
            // EnableRaisingEvents is turned on only after the handler is attached, so no creation
            // event is raised before it is in place.
            _fileSystemWatcher = new FileSystemWatcher(GenericTools.GetConversionEventsFolder());
            _fileSystemWatcher.Created += _fileSystemWatcher_Created;
            _fileSystemWatcher.EnableRaisingEvents = true;
          
        }

        private void _fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Invoke runs the update on the UI thread and blocks the watcher thread until it
            // finishes, as these controls may only be touched from the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                // Every created file reapplies the same contexts from the manager singleton;
                // nothing here hides the tab again once shown.
                this.dataSetConversionEventTabItem.Visibility = Visibility.Visible;
                (this.dataSetConversionEventTabItem.Content as ConversionProgress).DataContext = AnalyticsLocalDbConverterManager.GetInstance().FilesToConvertStatic;
                this.progressHeader.DataContext = AnalyticsLocalDbConverterManager.GetInstance().DataSetConversionModel;
            });
        }

        private void rdoFlatViewClicked_Checked(object sender, RoutedEventArgs e)
        {
            ShowFlaView();
        }

        private void ShowFlaView()
        {
            this.activeDataSets_FlatView.Visibility = Visibility.Visible;
            this.activeDataSets_TreeView.Visibility = Visibility.Collapsed;
        }

        private void rdoGroupViewClicked_Checked(object sender, RoutedEventArgs e)
        {
            ShowGroupView();
        }

        private void ShowGroupView()
        {
            this.activeDataSets_FlatView.Visibility = Visibility.Collapsed;
            this.activeDataSets_TreeView.Visibility = Visibility.Visible;
        }

        private void lblSearchQuery_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The dialog gets a snapshot list of wrappers whose datasets are loaded, and
            // ShowDialog blocks until it is closed.
            var dlgSearch = new dlgFacilitySearch(activeDataSet_Facilities.Where(a => !a.Dataset.UnLoaded).ToList()) 
            { WindowStartupLocation=WindowStartupLocation.CenterOwner };
            dlgSearch.ShowDialog();
        }
    }
}
