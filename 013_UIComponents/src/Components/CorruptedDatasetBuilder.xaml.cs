/*
 * A modal window runs a table copy on a BackgroundWorker, shows its progress, and reports the
 * outcome through DialogResult and three public properties. Loading the window starts the worker.
 * DoWork hands the stored config, dataset, empty facility database bytes and the worker itself to
 * CopySelectedTableData, then returns the dataset's AlternateFileLocation as the result. Progress
 * events that carry a ProgressInfo update two labelled progress bars and the taskbar entry.
 * Closing while the worker is busy requests cancellation instead of closing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using UIComponents.Controllers;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Configurations;

namespace UIComponents.Components {
	[Obsolete("This method will be completely removed in the future versions", true)]
	public partial class CorruptedDatasetBuilder : Window {
		private const int MINIMUM_ENTRIES_BEFORE_POSSIBLE_CANCELLATION = 1000;

		private Dataset dataset;
		private bool overwrite;
		private byte[] emptyFacilityDatabase;
		private BackgroundWorker backgroundWorker;
		private LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;

		public CorruptedDatasetBuilder(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig, Dataset dataset, byte[] emptyFacilityDatabase, bool overwrite = false) {
			this.InitializeComponent();
			this.dataset = dataset;
			this.overwrite = overwrite;
			this.emptyFacilityDatabase = emptyFacilityDatabase;
			this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig;
			// Progress reporting and cancellation are both enabled because the copy routine
			// receives this worker and Window_Closing calls CancelAsync on it.
			backgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			backgroundWorker.DoWork += BackgroundWorker_DoWork;
			backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
			backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
			this.Title = "Rebuilding dataset: " + dataset.FacilityName;
		}

		/// <summary>
		/// A cancelled run sets IsOperationCancelled and a false DialogResult; an error is stored
		/// in Error, shown, and gives false; a string result becomes OutputFilename and gives true.
		/// </summary>
		private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Cancelled) {
				this.IsOperationCancelled = true;
				this.DialogResult = false;
				Close();
			} else if (e.Error == null) {
				if (e.Result is string filename) {
					OutputFilename = filename;
					DialogResult = true;  //Ok, we are done
					Close();
					return;
				}
			} else {
				Error = e.Error;
				MessageBox.Show(this, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				DialogResult = false; //Failed
				this.Close();
				return;
			}
			// Reached only when the run ended without cancellation or error but its result was not
			// a string, for example a null AlternateFileLocation; the window stays open.
			taskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
		}

		private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (e.UserState is ProgressInfo info) {
				GenericTools.UpdateWorkProgress(info,
					lblPrimaryStatus, lblPrimaryCount, primaryProgressBar,
					lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, taskbarItemInfo);
			}
		}

		private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
			try {
				LinkingTELBEZO2Datasets.CopySelectedTableData(linkingTELBEZO2DatasetsConfig, dataset, emptyFacilityDatabase, backgroundWorker, MINIMUM_ENTRIES_BEFORE_POSSIBLE_CANCELLATION);
				e.Result = dataset.AlternateFileLocation;
			} catch (OperationCanceledException cancelEx) {
				// Cancelled is set when the token requested cancellation or the worker has a pending
				// cancellation; any other OperationCanceledException ends as a completion with no
				// result and no error.
				e.Cancel = cancelEx.CancellationToken.IsCancellationRequested || backgroundWorker.CancellationPending;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e) {
			// After one cancel request, further close attempts are refused while that request is
			// pending.
			if (backgroundWorker.CancellationPending) {
				//Only proceed if it's The Real Deal!
				e.Cancel = true;
			} else if (backgroundWorker.IsBusy) {
				backgroundWorker.CancelAsync();
				e.Cancel = true;
				//Stops closing: we'll wait for Cancellation to give us permission to proceed
			}
		}

		/// <summary>
		/// Set only by a successful run.
		/// </summary>
		public string OutputFilename { get; private set; }

		public bool IsOperationCancelled { get; private set; }
		public Exception Error { get; private set; }

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			backgroundWorker.RunWorkerAsync();
		}
	}
}
