/*
 * A WPF window that polls a local message queue for facility mode confirmation messages and then
 * reports the outcome to a server. A DispatcherTimer ticks every 500 ms and fetches the queued
 * messages. On a tick it shows the window if it is hidden, lists new user-facing notifications and
 * deletes every message it handles. When a completed or failed title arrives, or the user confirms
 * Cancel, a BackgroundWorker posts every collected message as JSON with a completed flag. Its
 * completion handler shows a success box only when the flag is true, then hides the window. The
 * static helper creates the window and shows it modally.
 */
using CoreComponents.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Synchronization;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ConfirmingFacilityModeRegistration.xaml
    /// </summary>
    [Obsolete("This method will be completely removed in the future versions", true)]
    public partial class ConfirmingFacilityModeRegistration : Window
    {
        /// <summary>
        /// Delay between polls while waiting for confirmation messages.
        /// </summary>
        private const int DISPATCHER_INTERVAL_MILLISECONDS = 500;
        /// <summary>
        /// Path appended to baseUrl for the report POST; hfrCode and completed are added as query
        /// parameters.
        /// </summary>
        private const string FACILITY_MODE_CONFIRMATION = "/Resources/FacilityModeConfirmationData";

        /// <summary>
        /// Runs the report POST off the UI thread; it is started either when waiting ends in a tick
        /// or from Cancel.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        private DispatcherTimer dispatcherTimer;

        private string baseUrl;
        private string hfrCode;
        /// <summary>
        /// Bound to lstChecks; it holds only non-internal notification messages, each with a
        /// distinct title and description pair.
        /// </summary>
        private ObservableCollection<UIComponents.Models.Synchronization.Message> notifications;
        /// <summary>
        /// Holds every retrieved message, internal ones included, in arrival order; it is never
        /// cleared and is serialized whole as the POST body.
        /// </summary>
        private List<UIComponents.Models.Synchronization.Message> serviceNotifications;

        private string appVersion;
        private string userAgent;
        private string analyticsVersion;

        /// <summary>
        /// Forwards only the HFR code, so the version and user agent request headers are sent as
        /// null.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions", true)]
        public ConfirmingFacilityModeRegistration(string baseUrl, FacilityModeConfiguration facilityModeConfiguration)
            :this(baseUrl, facilityModeConfiguration.HFRCode)
        {
            
        }
        /// <summary>
        /// Stores the settings, binds the list and wires the worker and timer; polling does not
        /// begin until Window_Loaded or StartWaitingForMessages starts the timer.
        /// </summary>
        public ConfirmingFacilityModeRegistration(string baseUrl, string hfrCode, string appVersion = null, string analyticsVersion = null, string userAgent = null)
        {
            InitializeComponent();


            this.baseUrl = baseUrl;
            this.hfrCode = hfrCode;
            this.appVersion = appVersion;
            this.analyticsVersion = analyticsVersion;
            this.userAgent = userAgent;

            notifications = new ObservableCollection<UIComponents.Models.Synchronization.Message>();
            serviceNotifications = new List<UIComponents.Models.Synchronization.Message>();

            lstChecks.ItemsSource = notifications;

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(DISPATCHER_INTERVAL_MILLISECONDS);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
        }

        /// <summary>
        /// Method that will retrieve facility mode registration confirmation
        /// from OBLAREXLocalService.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // When exitWaiting is set, the finally block leaves the timer stopped; failed chooses
            // the completed flag sent to the server.
            bool exitWaiting = false;
            bool failed = false;
            try
            {                
                // Stopped first so a slow tick, for example one blocked in a modal MessageBox, is
                // not re-entered; finally restarts it unless waiting has ended.
                dispatcherTimer.Stop();
                if (Message.RetrieveMessages(Message.Destination.FACILITY_MODE_CONFIRMATION) is List<UIComponents.Models.Synchronization.Message> messages && messages.Count > 0)
                {
                    // The window can be polling while hidden; the first batch shows it and clears
                    // notifications left from earlier.
                    if (!this.IsVisible)
                    {
                        ShowActivated = true;
                        notifications.Clear();
                        Show();
                    }                    

                    for (int i = 0; i < messages.Count; i++)
                    {
                        UIComponents.Models.Synchronization.Message message = messages[i];
                        serviceNotifications.Add(message);

                        // Every message is recorded for upload, but only non-internal
                        // notifications are shown to the user.
                        if (!message.IsInternalMessage && message.IsNotification)
                        {
                            // Select all items in order not to remove them when adding
                            // new items
                            lstChecks.SelectAll();

                            // Duplicates are skipped; if the same title and description arrive
                            // twice, the list shows one entry but serviceNotifications holds both.
                            bool messageExists = notifications.Where(m => m.Title == message.Title &&  m.Description == message.Description).Count() > 0;
                            if (!messageExists)
                            {                                
                                notifications.Add(message);
                                lstChecks.ScrollIntoView(message);
                                lblStatus.Content = message.Description;
                            }

                        }

                        // Deleted after handling so the next tick does not retrieve it again.
                        Message.DeleteMessage(message);

                        // The rest of the batch is still processed after a terminal title.
                        if (message.Title == "FACILITY_MODE_CONFIRMATION_COMPLETED")
                        {
                            exitWaiting = true;

                            lstChecks.SelectAll();
                            lblStatus.Content = "Operation Completed Successfully";
                            progressBar.Visibility = Visibility.Collapsed;
                        }
                        else if (message.Title == "FACILITY_MODE_CONFIRMATION_FAILED")
                        {
                            exitWaiting = true;

                            string descripton = "There was a problem when validating facility mode configuration.\n" +
                                                "Please contact your system administrator in order to resolve the problem.\n\n" +
                                                "Specific error description: " + message.Description;

                            // A failure message ends waiting: the error is shown, the rest of the
                            // batch is still deleted, and the failure is posted below.
                            failed = true;
                            MessageBox.Show(this, descripton, "Error");
                        }
                    }

                    // If one batch holds both a completed and a failed message, failed stays true
                    // and false is sent.
                    if (exitWaiting)
                    {
                        // Skipped when the worker is already running, for instance after Cancel
                        // has started it.
                        if (!backgroundWorker.IsBusy)
                        {
                            btnCancel.IsEnabled = false;
                            // true reports completion; a failure, like Cancel, passes false
                            // through the same request.
                            backgroundWorker.RunWorkerAsync(!failed);
                            // exitWaiting is true, so finally will not restart the timer either.
                            dispatcherTimer.Stop();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A tick error hides the window; unless exitWaiting was already set, finally
                // restarts the timer, so polling goes on and a later message shows the window
                // again.
                string errorDetails = GenericTools.ExceptionDetails(exception);

                MessageBox.Show(this, errorDetails, "Error");

                this.Hide();
            }
            finally
            {
                if (!exitWaiting)
                    dispatcherTimer.Start();                
            }            
        }

        /// <summary>
        /// Runs on the UI thread after DoWork; a false result hides the window with no message box,
        /// and a worker exception shows its details before hiding.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if(e.Result is bool completed)
                {
                    if (completed)
                    {
                        string completedSuccessfully = $"Operation completed successfully";

                        MessageBox.Show(this, completedSuccessfully, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    this.Hide();
                }                
            }
            else
            {
                string errorDetails = GenericTools.ExceptionDetails(e.Error);

                MessageBox.Show(this, errorDetails, "Error");

                this.Hide();
            }
        }
        /// <summary>
        /// Runs on a worker thread; the timer is stopped before both start paths, so ticks do not
        /// append to serviceNotifications while it is serialized.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if(e.Argument is bool completed)
            {
                string json = JsonConvert.SerializeObject(serviceNotifications);

                // The bool is formatted as True or False, so the query ends with completed=True or
                // completed=False.
                string url = $"{baseUrl}{FACILITY_MODE_CONFIRMATION}?hfrCode={hfrCode}&completed={completed}";

                Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                requestHeaders["Analytics-Version"] = analyticsVersion;
                requestHeaders["DAC-Version"] = appVersion;
                requestHeaders["User-Agent"] = userAgent;
                RequestResponse requestResponse = ServerRequest.Post(url, json, contentType: "application/json", headers: requestHeaders);

                // The result is the flag that was passed in, whatever the server returned.
                e.Result = completed;
            }
        }

        /// <summary>
        /// After a Yes answer it disables Cancel, stops polling and reports the operation as not
        /// completed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            string confirmMessage = "Preparing your computer is very importanta for smooth reporting and operation.\n" +
                                    "Are you sure you want to cancel this operation?";
            MessageBoxResult confirmResult = MessageBox.Show(
                                                this,
                                                confirmMessage,
                                                "Canceling Preparation",
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Question);
            if (confirmResult == MessageBoxResult.Yes)
            {
                btnCancel.IsEnabled = false;
                dispatcherTimer.Stop();
                backgroundWorker.RunWorkerAsync(false);
            }
        }

        /// <summary>
        /// Starts polling when the window is first loaded, unless StartWaitingForMessages has
        /// already started it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Start();                
            }
        }

        /// <summary>
        /// Lets a caller start polling without showing the window; the first retrieved batch then
        /// shows it.
        /// </summary>
        public void StartWaitingForMessages()
        {
            if (!dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// The parent becomes the owner only if it is visible; an error from setting Owner is
        /// ignored so the dialog still opens.
        /// </summary>
        public static void TryConfirmingFacilityModeRegistration(Window parentWindow, string baseUrl, string hfrCode)
        {
            Window currentParentWindow = null;

            if (parentWindow != null && parentWindow.IsVisible)
                currentParentWindow = parentWindow;

            try
            {
                ConfirmingFacilityModeRegistration confirmingRegistration = new ConfirmingFacilityModeRegistration(baseUrl, hfrCode);
                try
                {
                    confirmingRegistration.Owner = currentParentWindow;
                }
                catch
                {

                }

                confirmingRegistration.ShowDialog();
            }
            catch (Exception exception)
            {
                // Errors from creating or showing the window are reported against the parent,
                // which is null if it was not visible.
                string errorDetails = GenericTools.ExceptionDetails(exception);

                MessageBox.Show(currentParentWindow, errorDetails, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
