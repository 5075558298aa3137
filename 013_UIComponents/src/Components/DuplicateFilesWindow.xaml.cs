/*
 * Lets the user decide what happens to each listed duplicate file entry. The constructor wraps the
 * given list in a view model that it sets as the DataContext. The per-row Skip and Replace buttons
 * write a DuplicateOption onto the FileFacilityInfo held in their Tag. The keep-selected action
 * assigns Skip across whole HFRCode groups based on IsSelected, then sets DialogResult to true,
 * which closes the dialog and makes ShowDialog return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIComponents.HelperClasses;
using UIComponents.ViewModels;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for DuplicateFilesWindow.xaml
    /// </summary>
    public partial class DuplicateFilesWindow : Window
    {
        public DuplicateFilesWindow(List<FileFacilityInfo> fileFacilityInfos)
        {
            InitializeComponent();
            DataContext = new DuplicateFilesWindowViewModel(fileFacilityInfos);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Silently ignores any sender that is not a Button, or whose Tag does not hold a
        /// FileFacilityInfo.
        /// </summary>
        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is FileFacilityInfo info)
                {
                    info.DuplicateOption = DuplicateOption.Skip;
                }
            }
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is FileFacilityInfo info)
                {
                    info.DuplicateOption = DuplicateOption.Replace;
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Only codes with at least one selected entry are processed; entries of every other code
        /// keep their current option.
        /// </summary>
        private void btnKeepSelected_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DuplicateFilesWindowViewModel model)
            {
                var result = MessageBox.Show($"You have chosen to keep {model.Facilities.Where(a => a.IsSelected).Count()} files", "Keep the files", MessageBoxButton.OK);
                if (result == MessageBoxResult.OK)
                {
                    var _facilities = model.Facilities.Where(a => a.IsSelected).Select(a => a.HFRCode).Distinct().ToList();
                    foreach (var facility in _facilities)
                    {
                        // Counts this code's unselected entries; zero means the user selected
                        // every entry of the code.
                        var _selectedItems = model.Facilities.Where(a => a.HFRCode == facility && !a.IsSelected).Count();
                        // Example: code A has two entries, both selected, so this branch marks
                        // both as Skip. Code B has three entries with one selected, so the else
                        // branch marks the two unselected entries as Skip and leaves the selected
                        // entry's option unchanged.
                        if (_selectedItems == 0)
                        {
                            var _skipItems = model.Facilities.Where(a => a.HFRCode == facility).ToList();
                            if (_skipItems.Count() > 0)
                            {
                                foreach (var item in _skipItems)
                                {
                                    item.DuplicateOption = DuplicateOption.Skip;
                                }
                            }
                        }
                        else
                        {
                            var _skipItems = model.Facilities.Where(a => a.HFRCode == facility).ToList();
                            if (_skipItems.Count() > 0)
                            {
                                foreach (var item in _skipItems)
                                {
                                    if (item.IsSelected == false)
                                        item.DuplicateOption = DuplicateOption.Skip;
                                }
                            }
                        }
                    }
                    // Reached only after OK, so the dialog closes with a true result once the
                    // options are assigned.
                    DialogResult = true;
                }

            }
        }
    }
}
