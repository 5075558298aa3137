using System.Linq;
using System.Net;
using System.Windows;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace UIComponents.Components
{
    /// <summary>
    /// Adds a facility, with the authentication key of its TELBEZO2 export service, to the token
    /// file of the TELBEZO2Connection that opened it. The key is kept only once the service answers
    /// the request named by requestType with it.
    /// </summary>
    public partial class AuthenticationKeyEditor : Window
    {
        private readonly TELBEZO2Connection telbezo2Connection;

        /// <summary>
        /// The request the key is checked with ("getTheLastConnectedExportForAnalysis": the export
        /// service names the facility's last connected database).
        /// </summary>
        public string RequestType { get; }

        public AuthenticationKeyEditor(string requestType, TELBEZO2Connection telbezo2Connection)
        {
            InitializeComponent();
            RequestType = requestType;
            this.telbezo2Connection = telbezo2Connection;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string hfrCode = txtHFRCode.Text.Trim();
            if (string.IsNullOrWhiteSpace(txtFacilityName.Text) || hfrCode.Length == 0 || string.IsNullOrWhiteSpace(pwdAuthKey.Password))
            {
                MessageBox.Show(this, "Facility name, HFR code and authentication key are required", "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            RequestResponse response = ServerRequest.GetExportForAnalysisDatabase(pwdAuthKey.Password, hfrCode, ServerRequest.GetExportForAnalysisUrl(string.Empty), null, null);
            if (response == null || response.Status != WebExceptionStatus.Success)
            {
                MessageBox.Show(this, "The facility's export service did not accept the key: " + response?.StatusMessage, RequestType, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A facility added again takes the new name and key.
            var facilities = telbezo2Connection.getFacilitiesToConnect().Where(f => f.FacilityHFR != hfrCode).ToList();
            facilities.Add(new FacilityTELBEZO2Token { FacilityName = txtFacilityName.Text.Trim(), FacilityHFR = hfrCode, AuthKey = pwdAuthKey.Password });
            telbezo2Connection.addFacilityTokens(facilities);
            telbezo2Connection.listFacilities.ItemsSource = telbezo2Connection.getFacilitiesToConnect();
            DialogResult = true;
        }
    }
}
