/*
 * Shows the application's log files and lets the user browse one at a time. The constructor fills
 * one box with every LogType value and another with all "*.log" files under the app logs folder,
 * searching subfolders. Picking a file loads its entries and keeps the full list in the list box's
 * Tag, so the type filter always works from the unfiltered entries. Each type change replaces the
 * displayed list and resets the text search, which only narrows the current view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CoreComponents.Logging;

using UIComponents.HelperClasses;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : Window
    {
        public LogViewer()
        {
            InitializeComponent();

            // Enum.GetValues returns every declared value, including All, so the box offers "show
            // everything" as a normal choice.
            LogType[] typeList = (LogType[]) Enum.GetValues(typeof(LogType));

            this.cboLogType.ItemsSource = typeList;
            // No source is loaded yet, so Tag is null and any type filtering this selection
            // triggers does nothing until a file is chosen.
            this.cboLogType.SelectedItem = LogType.All;

            //  Load app log files.
            string folderPath = GenericTools.GetAppLogsFolder();
            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
            FileInfo[] fileList = directoryInfo.GetFiles("*.log", SearchOption.AllDirectories);

            this.cboLogSource.ItemsSource = fileList;
            this.cboLogSource.DisplayMemberPath = "Name";
        }

        private void cboLogType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.FilterLogsByType();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The default view wraps whatever list the type filter last set, so the search applies
            // on top of the type filter.
            ICollectionView collection = CollectionViewSource.GetDefaultView(this.listBox.ItemsSource);

            if (collection != null)
            {
                string keyword = this.txtSearch.Text;

                if (string.IsNullOrWhiteSpace(keyword))
                    collection.Filter = null;
                else
                {
                    collection.Filter =
                        (item) =>
                        {
                            Log log = item as Log;

                            if (log != null)
                            {
                                // string.Contains is ordinal and case-sensitive: keyword "Err"
                                // matches "Error opening" but not "error opening".
                                return log.Contents.Contains(keyword);
                            }

                            return false;
                        };
                }
            }
        }

        /// <summary>
        /// Loads the chosen file, then reapplies the current type choice to the new entries.
        /// </summary>
        private void cboLogSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FileInfo fileInfo = this.cboLogSource.SelectedItem as FileInfo;

            if (fileInfo != null)
            {
                if (fileInfo.Exists)
                {
                    List<Log> logs = CoreComponents.Logging.Logger.GetLogs(fileInfo.FullName);

                    this.listBox.ItemsSource = logs;

                    // The unfiltered list is kept here because ItemsSource may later hold only a
                    // filtered copy.
                    this.listBox.Tag = logs;
                }
                else
                {
                    // A file removed since the list was built leaves the view empty, and the null
                    // Tag makes FilterLogsByType return early.
                    this.listBox.ItemsSource = null;
                    this.listBox.Tag = null;
                }

                FilterLogsByType();
            }
        }

        private void FilterLogsByType()
        {
            object logTypeAsObject = this.cboLogType.SelectedItem;

            if (logTypeAsObject is LogType)
            {
                LogType logType = (LogType)logTypeAsObject;

                // Always filters from the full list in Tag, so switching from Warning back to All
                // restores every entry.
                List<Log> logs = this.listBox.Tag as List<Log>;

                if (logs != null)
                {
                    if (logType == LogType.All)
                        this.listBox.ItemsSource = logs;
                    else
                    {
                        // ToList makes a new list, so the list kept in Tag stays whole.
                        logs = logs.Where(g => g.Type == logType).ToList();
                        this.listBox.ItemsSource = logs;
                    }

                    // The search filter on the new view is reset and the box is cleared, so the
                    // visible list and the empty box agree.
                    CollectionViewSource.GetDefaultView(this.listBox.ItemsSource).Filter = null;
                    this.txtSearch.Clear();
                }
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            string folderPath = GenericTools.GetAppLogsFolder();
            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
            FileInfo[] fileList = directoryInfo.GetFiles("*.log", SearchOption.AllDirectories);

            this.cboLogSource.ItemsSource = fileList;
            this.cboLogSource.DisplayMemberPath = "Name";
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fileInfo = this.cboLogSource.SelectedItem as FileInfo;

            if (fileInfo != null)
            {
                Logger.ClearLogs(fileInfo.FullName);

                // Reuses the refresh handler to rebuild the file list after clearing.
                btnRefresh_Click(null, null);
            }
        }
    }
}
