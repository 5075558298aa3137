/*
 * Lets the user set a DuplicateOption for each listed file entry, using the same view model type
 * as the duplicates window. The row buttons set Skip or Replace on the FileFacilityInfo in their
 * Tag. The bulk action sets every entry to Replace and closes the dialog with DialogResult true.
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
    /// Interaction logic for ReplaceExistingFilesWindow.xaml
    /// </summary>
    public partial class ReplaceExistingFilesWindow : Window
    {
        public ReplaceExistingFilesWindow(List<FileFacilityInfo> fileFacilityInfos)
        {
            InitializeComponent();
            DataContext = new DuplicateFilesWindowViewModel(fileFacilityInfos);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Ignores any sender that is not a Button carrying a FileFacilityInfo in its Tag.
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

        /// <summary>
        /// Both close paths report true, so ShowDialog returns true even when no option was
        /// changed.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// IsSelected is not consulted here: the message counts all entries, and every entry is set
        /// to Replace.
        /// </summary>
        private void btnKeepSelected_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DuplicateFilesWindowViewModel model)
            {
                var result = MessageBox.Show($"The following {model.Facilities.Count()} files will be replaced", "Replace files", MessageBoxButton.OK);
                if (result == MessageBoxResult.OK)
                {
                    // Grouping by distinct HFRCode still updates each entry exactly once. For
                    // example, codes A, A, B give group A with two entries and group B with one,
                    // for three updates in all.
                    var _facilities = model.Facilities.Select(a => a.HFRCode).Distinct().ToList();
                    foreach (var facility in _facilities)
                    {
                        var _selectedItems = model.Facilities.Where(a => a.HFRCode == facility).ToList();
                        foreach (var item in _selectedItems)
                        {
                            item.DuplicateOption = DuplicateOption.Replace;
                        }
                    }
                    DialogResult = true;
                }
            }

        }
    }
}
