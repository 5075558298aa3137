/*
 * Shows a list of file names in a data grid and lets the user cancel or skip them. A modal caller
 * reads DialogResult as false after Cancel and true after Skip.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using UIComponents.Models;
 
namespace UIComponents.Components
{
    public partial class CorruptedDatasetsList : Window
    {
        public CorruptedDatasetsList()
        {
            InitializeComponent();
        }

        public CorruptedDatasetsList(System.Collections.Generic.List<string> files)
        {
            InitializeComponent();
            // Each string becomes an MSAccessFileInfo with only FileName set. A null list throws
            // from Select, and ToList takes a snapshot, so later changes to files are not shown.
            corruptedFilesDataGrid.ItemsSource = files.Select(a => new MSAccessFileInfo() { FileName = a }).ToList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With an owner the window centres on it; without one it centres on the screen.
            if (Owner != null)
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            CollectionViewSource mSAccessFileInfoViewSource = ((CollectionViewSource)(this.FindResource("mSAccessFileInfoViewSource")));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSkipFiles_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
