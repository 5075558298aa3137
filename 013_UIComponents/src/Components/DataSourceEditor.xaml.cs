using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Windows;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Configurations;

namespace UIComponents.Components
{
    /// <summary>
    /// Chooses where the data comes from: in facility mode the facility's TELBEZO2 export service,
    /// reached with the facility's HFR code and authentication key; otherwise data files linked
    /// through ExportForAnalysisDataSourceEditor.
    /// </summary>
    public partial class DataSourceEditor : Window
    {
        private readonly LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;

        public bool FacilityModeSelected { get; private set; }
        public string Key { get; private set; }
        public string HFRCode { get; private set; }

        /// <summary>
        /// The facility's database on this SQL Server instance, as named by its export service.
        /// </summary>
        public string ExportForAnalysisDatabase { get; private set; }
        public string ExportConnectionString { get; private set; }
        public List<Dataset> Datasets { get; private set; }

        /// <summary>
        /// Without a configuration the stored linking configuration is used.
        /// </summary>
        public DataSourceEditor(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig)
        {
            InitializeComponent();
            this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig ?? GenericTools.GetExportForAnalysisLocatorConfig();
        }

        private void btnLinkDataFiles_Click(object sender, RoutedEventArgs e)
        {
            var editor = new ExportForAnalysisDataSourceEditor(linkingTELBEZO2DatasetsConfig, new Dictionary<string, object>()) { Owner = this };
            if (editor.ShowDialog() == true)
            {
                Datasets = editor.Datasets;
                lblLinkedDatasets.Content = string.Format("{0} datasets linked", Datasets.Count);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (rbFacilityMode.IsChecked == true)
            {
                if (string.IsNullOrWhiteSpace(txtHFRCode.Text) || string.IsNullOrWhiteSpace(pwdKey.Password))
                {
                    MessageBox.Show(this, "HFR code and authentication key are required", "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The export service names the facility's database only for a key it accepts.
                RequestResponse response = ServerRequest.GetExportForAnalysisDatabase(pwdKey.Password, txtHFRCode.Text.Trim(), ServerRequest.GetExportForAnalysisUrl(string.Empty), null, null);
                if (response == null || response.Status != WebExceptionStatus.Success || string.IsNullOrWhiteSpace(response.Body))
                {
                    MessageBox.Show(this, "The facility's export service did not accept the key: " + response?.StatusMessage, "Facility Mode", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                SqlConnectionStringBuilder builder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
                builder.InitialCatalog = response.Body.Trim();
                FacilityModeSelected = true;
                HFRCode = txtHFRCode.Text.Trim();
                Key = pwdKey.Password;
                ExportForAnalysisDatabase = builder.InitialCatalog;
                ExportConnectionString = builder.ToString();
            }
            else if (Datasets == null || Datasets.Count == 0)
            {
                MessageBox.Show(this, "Link the data files first", "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true;
        }
    }
}
