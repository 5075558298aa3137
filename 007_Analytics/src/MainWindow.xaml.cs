using Analytics.Components;
using CoreComponents.Models;
using System.Collections.ObjectModel;
using System.Windows;
using UIComponents.HelperClasses.Analytics;
using UIComponents.Models;

namespace Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: lists the linked datasets (ActiveDataSets), shows the
    /// conversion status reported by AnalyticsLocalDbConverterManager and opens dlgManageDataSets.
    /// </summary>
    public partial class MainWindow : Window, IHostWindow
    {
        private ObservableCollection<Dataset> datasets;
        private GlobalConfigurations configurations;

        public MainWindow(ObservableCollection<Dataset> datasets, GlobalConfigurations configurations)
        {
            InitializeComponent();
            this.configurations = configurations;
            UpdateDatasets(datasets);
        }

        /// <summary>
        /// App calls this from the converted-files watcher's thread, so the list is handed to the
        /// window through its dispatcher.
        /// </summary>
        public void UpdateDatasets(ObservableCollection<Dataset> datasets)
        {
            Dispatcher.Invoke(() =>
            {
                this.datasets = datasets;
                activeDataSets.ItemsSource = datasets;
            });
        }

        public void UpdateDataBaseConversionStatus(string message)
        {
            txtConversionStatus.Text = message;
        }

        public void DataBaseConversionFinishedStatus()
        {
            txtConversionStatus.Text = "Conversion finished";
        }

        private void btnManageDataSets_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new dlgManageDataSets(datasets, this) { Owner = this };
            dlg.ShowDialog();
        }
    }
}
