/*
 * Wraps a list of duplicate facility files in an observable collection and keeps CanSkipSelected
 * current as items are added or their selection changes. The constructor hooks the collection's
 * change event before adding items, so each added item gets a PropertyChanged subscription and the
 * flag is recomputed. After that, an IsSelected change on any item triggers the same recount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UIComponents.HelperClasses;

namespace UIComponents.ViewModels
{
    public class DuplicateFilesWindowViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<FileFacilityInfo> Facilities { get; }

        private bool _canSkipSelected;
        public bool CanSkipSelected
        {
            get => _canSkipSelected;
            set
            {
                if (_canSkipSelected != value)
                {
                    _canSkipSelected = value;
                    OnPropertyChanged(nameof(CanSkipSelected));
                }
            }
        }

        public DuplicateFilesWindowViewModel(List<FileFacilityInfo> fileFacilityInfos)
        {
            Facilities = new ObservableCollection<FileFacilityInfo>();
            // Subscribing before the loop below matters, because items added earlier would not get
            // their selection handler.
            Facilities.CollectionChanged += Facilities_CollectionChanged;

            foreach (var item in fileFacilityInfos)
            {
                Facilities.Add(item);
            }
        }

        private void Facilities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Subscribe to PropertyChanged event for each new item added to the collection
            if (e.NewItems != null)
            {
                foreach (FileFacilityInfo newItem in e.NewItems)
                {
                    newItem.PropertyChanged += Facility_PropertyChanged;
                }
            }

            // Runs after every collection change, including each add in the constructor, so the
            // flag reflects the current counts.
            UpdateCanSkipSelected();
        }

        private void Facility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileFacilityInfo.IsSelected))
            {
                UpdateCanSkipSelected();
            }
        }

        private void UpdateCanSkipSelected()
        {
            // For example, 2 selected of 5 gives true, while 0 of 5 or 5 of 5 gives false. An
            // empty collection gives false.
            int selectedCount = Facilities.Count(f => f.IsSelected);
            int totalCount = Facilities.Count;

            // Can skip selected if at least one item is selected and not all items are selected
            CanSkipSelected = selectedCount > 0 && selectedCount < totalCount;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
