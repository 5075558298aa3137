/*
 * A WPF user control that keeps facility tokens in one JSON file under the machine-wide
 * application-data folder and lets the user queue report requests for the facilities selected in
 * its list. The token file is loaded at construction and re-read before each action, sorted by
 * facility name and bound to the list box. Removing facilities rewrites the file with the
 * facilities that were not selected, or deletes it when none remain. Queuing writes one JSON
 * request file per facility, named by its HFR, into a separate requests folder, and refuses the
 * whole batch if any selected HFR already has a request file there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Newtonsoft.Json;
using UIComponents.Models;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for TELBEZO2Connection.xaml
    /// </summary>
    public partial class TELBEZO2Connection : UserControl
    {
        private const string TokenFolder = "AuthTokens";
        private const string TokenFilename = "FacilityAuthTokens.json";
        /// <summary>
        /// Set by hasAuthToken whenever the token folder exists, so it stays null until that check
        /// has run with the folder present.
        /// </summary>
        private string ExistingTokenFileName;
        private const string Publisher = "ZENMELIX";
        /// <summary>
        /// Each reload assigns a new list rather than changing this one, so the list box shows new
        /// data only after ItemsSource is assigned again.
        /// </summary>
        private List<FacilityTELBEZO2Token> facilities;
        private const string ReportGenerationRequestFolder = "CqiReportRequests";

        public TELBEZO2Connection()
        {
            this.InitializeComponent();
            this.GetFacilitiesToConnect();
            // The list is loaded before binding, so an absent token file shows as an empty list
            // rather than a null source.
            listFacilities.ItemsSource = this.facilities;
        }

        /// <summary>
        /// Returns true only when both the folder and the file exist, and records the file path as
        /// a side effect.
        /// </summary>
        private bool hasAuthToken()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string tokenFolderInAppData = System.IO.Path.Combine(appData, Publisher, "DAC", TokenFolder);
            if(!Directory.Exists(tokenFolderInAppData)) return false;
            this.ExistingTokenFileName = System.IO.Path.Combine(tokenFolderInAppData, TokenFilename);
            return File.Exists(this.ExistingTokenFileName);
        }

        private List<string> pendingReports = new List<string>();
        /// <summary>
        /// Rebuilds pendingReports from the names of the request files, with each name cut at its
        /// first dot: "ABC.json" gives "ABC", and "12.3.json" gives "12".
        /// </summary>
        private void GetPendingFacilitiesToReport()
        {
            this.pendingReports.Clear();
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string existingRequestsFolder = System.IO.Path.Combine(appData, Publisher, "DAC", ReportGenerationRequestFolder);

            if (Directory.Exists(existingRequestsFolder))
            {
                var requestFound = Directory.GetFiles(existingRequestsFolder, "*.json", System.IO.SearchOption.TopDirectoryOnly);
                foreach (var request in requestFound)
                {
                    var pendingRport = System.IO.Path.GetFileName(request);
                    pendingRport = pendingRport.Split('.').First();
                    this.pendingReports.Add(pendingRport);
                }
            }
        }

        /// <summary>
        /// When no token file exists, an empty list is used so that callers can always enumerate
        /// facilities.
        /// </summary>
        private void GetFacilitiesToConnect()
        {
            bool hasAuth = this.hasAuthToken();
            if (hasAuth)
            {
                string json = File.ReadAllText(this.ExistingTokenFileName);
                var result = JsonConvert.DeserializeObject<List<FacilityTELBEZO2Token>>(json);
                this.facilities = result.OrderBy(f => f.FacilityName).ToList();
            }
            else this.facilities = new List<FacilityTELBEZO2Token>();
        }

        private void btnAddFacility_Click(object sender, RoutedEventArgs e)
        {
            string requestType = "getTheLastConnectedExportForAnalysis";
            AuthenticationKeyEditor authenticationKeyEditor = new AuthenticationKeyEditor(requestType, this);
            authenticationKeyEditor.ShowDialog();
        }

        private void btnGenerateReports_Click(object sender, RoutedEventArgs e)
        {
            this.GetFacilitiesToConnect();
            List<FacilityTELBEZO2Token> selectedFacilities = new List<FacilityTELBEZO2Token>();
            // The selected items belong to the list bound earlier, and the reload above has
            // replaced that list, so each facility is found again by HFR.
            foreach(FacilityTELBEZO2Token facHFR in listFacilities.SelectedItems)
            {
                // Single throws if the reloaded file has no facility, or more than one, with this
                // HFR.
                FacilityTELBEZO2Token selected = this.facilities.Where(f => f.FacilityHFR.Equals(facHFR.FacilityHFR)).Single();
                if (selected != null) selectedFacilities.Add(selected);
            }
            bool doContinue = true; string message = string.Empty;
            // Each click rescans the folder, so pendingReports holds the request files there now.
            this.GetPendingFacilitiesToReport();
            if (this.pendingReports.Count() > 0)
            {
                var facilityHFRs = selectedFacilities.Select(r => r.FacilityHFR).ToArray();
                // For example, selected HFRs {A, B} and pending {B, C} give {B}, and the whole
                // batch is then refused.
                var similarities = facilityHFRs.Intersect(this.pendingReports.ToArray()).ToArray();
                if(similarities.Count() > 0)
                {
                    message = "Report generation has already been initiated for: \n";
                    foreach (var hfr in similarities)
                    {
                        message += $"{selectedFacilities.First(f => f.FacilityHFR.Equals(hfr)).FacilityName}" + "\n";
                    }
                    message += "Please select another facility";
                    doContinue = false;
                }
            }
            // With nothing selected, AddFacilitiesToReport writes nothing and the message reports
            // 0 facilities.
            if (doContinue)
            {
                this.AddFacilitiesToReport(selectedFacilities);
                message = $"Report generation for {selectedFacilities.Count()} Facilities is initiated";
            }

            MessageBox.Show(message, "Notification", MessageBoxButton.OK, MessageBoxImage.Information);
            // The selection is cleared in both the refused and the accepted case.
            listFacilities.SelectedItems.Clear();
        }
        private void AddFacilitiesToReport(List<FacilityTELBEZO2Token> FacHFRs)
        {
            // An empty selection exits before the requests folder is created.
            if (FacHFRs.Count > 0)
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string reportsRequestFolder = System.IO.Path.Combine(appData, Publisher, "DAC", ReportGenerationRequestFolder);

                if (!Directory.Exists(reportsRequestFolder))
                {
                    Directory.CreateDirectory(reportsRequestFolder);
                }
                foreach (FacilityTELBEZO2Token facHFR in FacHFRs)
                {
                    // The file is named by HFR so that GetPendingFacilitiesToReport can recover
                    // the HFR from the name. An existing file for the same HFR is deleted and
                    // written again.
                    var requestFileName = $"{facHFR.FacilityHFR}.json";
                    requestFileName = System.IO.Path.Combine(reportsRequestFolder, requestFileName);
                    if (File.Exists(requestFileName)) File.Delete(requestFileName);

                    // Each request holds the facility's name, HFR and AuthKey.
                    var requestToSave = new Dictionary<string, string>() { { "FacilityName", facHFR.FacilityName }, { "FacilityHFR", facHFR.FacilityHFR }, { "AuthKey", facHFR.AuthKey } };
                    var serilizedRequest = JsonConvert.SerializeObject(requestToSave);
                    File.WriteAllText(requestFileName, serilizedRequest);
                }
            }
        }
        private void btnRemoveFacility_Click(object sender, RoutedEventArgs e)
        {
            this.GetFacilitiesToConnect();
            List<FacilityTELBEZO2Token> facilitiesToSave = new List<FacilityTELBEZO2Token>();
            List<string> facilitesToRemove = new List<string>();
            // Removal matches by HFR, so every stored facility with a selected HFR is dropped.
            foreach (FacilityTELBEZO2Token facHFR in listFacilities.SelectedItems) facilitesToRemove.Add(facHFR.FacilityHFR);

            foreach (FacilityTELBEZO2Token facility in this.facilities)
            {
                if (!facilitesToRemove.Contains(facility.FacilityHFR)) facilitiesToSave.Add(facility);
            }
            // If nothing was selected, the file is rewritten unchanged. If everything was
            // selected, the file is deleted. If the list was empty and nothing was selected,
            // neither branch runs.
            if (facilitiesToSave.Count > 0)
            {
                this.addFacilityTokens(facilitiesToSave);
                this.GetFacilitiesToConnect();
                listFacilities.ItemsSource = this.facilities;
            }
            else if (facilitesToRemove.Count > 0)
            {
                if (File.Exists(ExistingTokenFileName)) File.Delete(ExistingTokenFileName);
                this.GetFacilitiesToConnect();
                listFacilities.ItemsSource = this.facilities;
            }
        }

        /// <summary>
        /// Replaces the whole token file with the given list, so callers must pass the full set of
        /// facilities and not just new ones. The folder is created if it is missing.
        /// </summary>
        internal void addFacilityTokens(List<FacilityTELBEZO2Token> facilities)
        {
            string publisher = Publisher;
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string tokenFolderInAppData = System.IO.Path.Combine(appData, publisher, "DAC", TokenFolder);

            if (!Directory.Exists(tokenFolderInAppData))
            {
                Directory.CreateDirectory(tokenFolderInAppData);
            }

            string filepath_facility_token = System.IO.Path.Combine(tokenFolderInAppData, TokenFilename);
            if (File.Exists(filepath_facility_token)) File.Delete(filepath_facility_token);
            string serilizedFacilities = JsonConvert.SerializeObject(facilities);
            File.WriteAllText(filepath_facility_token, serilizedFacilities);
        }
        /// <summary>
        /// Re-reads the token file before returning, so callers get the stored state rather than
        /// the list currently bound.
        /// </summary>
        public List<FacilityTELBEZO2Token> getFacilitiesToConnect()
        {
            this.GetFacilitiesToConnect();
            return this.facilities;
        }
    }
}
