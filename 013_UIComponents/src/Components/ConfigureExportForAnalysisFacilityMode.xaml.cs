/*
 * Checks the local setup for the export-for-analysis facility mode and shows whether each check
 * passed or failed. The checks start when the window loads and run on a background worker, one
 * after another: the TELBEZO2 install directory, then its configuration files, then the export
 * folder. Each check updates its image and label on the UI thread. When a check fails, the checks
 * after it are also marked failed and are not run. The shared flag atLeastOneConditionFailed is
 * reset in DoWork and read in RunWorkerCompleted, where the Enable button is turned on only if
 * every check passed and no exception occurred.
 */
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using UIComponents.HelperClasses;
using UIComponents.Models.Synchronization;
using System.ComponentModel;
using System.Windows.Threading;
using Newtonsoft.Json;
using CoreComponents.Models;


namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ConfigureExportForAnalysisFacilityMode.xaml
    /// </summary>
    public partial class ConfigureExportForAnalysisFacilityMode : Window
    {

        /// <summary>
        /// Runs the three checks off the UI thread so the window can repaint while the one-second
        /// pauses and file-system calls take place.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// These come from the window's resources; if a key is missing or the resource is not a
        /// BitmapImage, the field is null and any check that uses it sets the image Source to null.
        /// </summary>
        private BitmapImage pleaseWaitImage;
        private BitmapImage passedImage;
        private BitmapImage failedImage;

        public ConfigureExportForAnalysisFacilityMode()
        {
            InitializeComponent();

            backgroundWorker = new BackgroundWorker();
            // Progress reporting is switched on because the worker is handed to the status
            // progress bar control below.
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            statusProgressBars.BackgroundWorker = backgroundWorker;
            // The progress bar stays hidden until Window_Loaded starts the checks.
            statusProgressBars.Visibility = Visibility.Collapsed;

            pleaseWaitImage = this.TryFindResource("PleaseWaitImageSource") as BitmapImage;
            passedImage = this.TryFindResource("PassedImageSource") as BitmapImage;
            failedImage = this.TryFindResource("FailedImageSource") as BitmapImage;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns or throws. The Enable button is turned on
        /// only when DoWork ended without an exception and no check set the failure flag. An
        /// exception from a check, such as an access error while listing files or creating the
        /// export folder, arrives here as e.Error and leaves the button disabled.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            statusProgressBars.StopCountingElapsedTime();
            statusProgressBars.Visibility = Visibility.Collapsed;
            if (e.Error == null)
            {
                if (atLeastOneConditionFailed)
                {                    
                    btnEnable.IsEnabled = false;
                }
                else
                {                    
                    btnEnable.IsEnabled = true;
                }
            }
            else
            {
                btnEnable.IsEnabled = false;
            }
        }

        /// <summary>
        /// Set by any failing check on the worker thread and read by the completion handler on the
        /// UI thread once the worker has finished.
        /// </summary>
        private bool atLeastOneConditionFailed;
        /// <summary>
        /// Each later check runs only if the earlier ones returned true. The pauses run even after
        /// a failure, so the sequence always takes about three seconds. e.Result is true only when
        /// all three checks pass.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset first so the completion handler sees only the failures from this run.
            atLeastOneConditionFailed = false;

            Thread.Sleep(1000);
            bool telbezo2Installation = CheckTELBEZO2Installation();

            Thread.Sleep(1000);
            if (telbezo2Installation)
                telbezo2Installation = CheckTELBEZO2Configurations();

            Thread.Sleep(1000);
            if (telbezo2Installation)
                telbezo2Installation = CheckExportForAnalysisFolder();


            e.Result = telbezo2Installation;
        }

        /// <summary>
        /// All three buttons are disabled while the checks run. RunWorkerAsync throws
        /// InvalidOperationException if the worker is already busy.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            statusProgressBars.Visibility = Visibility.Visible;
            statusProgressBars.DisplayMessage("Please wait...");
            btnEnable.IsEnabled = false;
            btnDisable.IsEnabled = false;
            btnCancel.IsEnabled = false;

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Method that will check if processor installation directory
        /// exists.
        /// </summary>
        private bool CheckTELBEZO2Installation()
        {
            // The check passes only if this fixed directory exists; the next check reads from the
            // same directory.
            string installLocation = @"C:\OBLAREX";
            DirectoryInfo di = new DirectoryInfo(installLocation);

            if (di.Exists)
            {                
                // Invoke marshals the control updates to the UI thread and blocks the worker until
                // they are done, so the labels are updated in check order.
                this.Dispatcher.Invoke(() => {
                    imgTELBEZO2Installation.Source = passedImage;

                    string content = lblTELBEZO2Installation.Content as string;
                    // This appends to whatever the label already shows. If Content is not a
                    // string, the cast gives null and the label becomes just " - PASSED".
                    lblTELBEZO2Installation.Content = $"{content} - PASSED";
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                // The two later checks will not run, so their rows are marked failed here as well.
                atLeastOneConditionFailed = true;
                this.Dispatcher.Invoke(() => {
                    imgTELBEZO2Installation.Source = failedImage;
                    imgTELBEZO2Configurations.Source = failedImage;
                    imgExportForAnalysisFolder.Source = failedImage;

                    string content = lblTELBEZO2Installation.Content as string;
                    lblTELBEZO2Installation.Content = $"{content} - FAILED";

                    content = lblTELBEZO2Configurations.Content as string;
                    lblTELBEZO2Configurations.Content = $"{content} - FAILED";

                    content = lblExportForAnalysisFolder.Content as string;
                    lblExportForAnalysisFolder.Content = $"{content} - FAILED";
                }, System.Windows.Threading.DispatcherPriority.Normal);

                return false;
            }

            return true;
        }

        private bool CheckTELBEZO2Configurations()
        {
            string installLocation = @"C:\OBLAREX";
            DirectoryInfo di = new DirectoryInfo(installLocation);

            // GetFiles searches only the top level of the directory. At least two .mde files are
            // needed: for example, a single .mde file makes this check and the export-folder check
            // fail.
            FileInfo[] processorConfigurations = di.GetFiles("*.mde");

            if (processorConfigurations.Length < 2)
            {
                atLeastOneConditionFailed = true;
                this.Dispatcher.Invoke(() => {                    
                    imgTELBEZO2Configurations.Source = failedImage;
                    imgExportForAnalysisFolder.Source = failedImage;

                    string content = lblTELBEZO2Configurations.Content as string;
                    lblTELBEZO2Configurations.Content = $"{content} - FAILED";

                    content = lblExportForAnalysisFolder.Content as string;
                    lblExportForAnalysisFolder.Content = $"{content} - FAILED";
                }, System.Windows.Threading.DispatcherPriority.Normal);

                return false;
            }
            else
            {
                // With enough .mde files present, the directory must also contain this exact file.
                // No match gives an empty array, which fails the check.
                FileInfo[] myConnFile = di.GetFiles("MyConnsInfo.txt");

                if (myConnFile.Length == 0)
                {
                    atLeastOneConditionFailed = true;
                    this.Dispatcher.Invoke(() => {                        
                        imgTELBEZO2Configurations.Source = failedImage;
                        imgExportForAnalysisFolder.Source = failedImage;

                        string content = lblTELBEZO2Configurations.Content as string;
                        lblTELBEZO2Configurations.Content = $"{content} - FAILED";

                        content = lblExportForAnalysisFolder.Content as string;
                        lblExportForAnalysisFolder.Content = $"{content} - FAILED";
                    }, System.Windows.Threading.DispatcherPriority.Normal);

                    return false;
                }

                this.Dispatcher.Invoke(() => {
                    imgTELBEZO2Configurations.Source = passedImage;

                    string content = lblTELBEZO2Configurations.Content as string;
                    lblTELBEZO2Configurations.Content = $"{content} - PASSED";                    
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }

            return true;
        }

        private bool CheckExportForAnalysisFolder()
        {
            // The folder is created if it is absent, so this check can fail only by throwing. A
            // failed CreateDirectory ends DoWork with an error, and the completion handler then
            // leaves Enable disabled.
            string exportForAnalysisLocation = @"C:\OBLAREX\ExportTELBEZO2";
            if (!Directory.Exists(exportForAnalysisLocation))
                Directory.CreateDirectory(exportForAnalysisLocation);

            this.Dispatcher.Invoke(() => {
                imgExportForAnalysisFolder.Source = passedImage;

                string content = lblExportForAnalysisFolder.Content as string;
                lblExportForAnalysisFolder.Content = $"{content} - PASSED";
            }, System.Windows.Threading.DispatcherPriority.Normal);

            return true;
        }
        /// <summary>
        /// Each of the three button handlers only closes the window.
        /// </summary>
        private void btnDisable_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
        }

        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
