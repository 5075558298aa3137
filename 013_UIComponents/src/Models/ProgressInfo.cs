/*
 * A background job fills a ProgressInfo and sends the object itself through its BackgroundWorker.
 * The UI side hands it to UpdateWorkProgress, which writes the two rows of labels and bars and the
 * taskbar. The primary count always ends with the time elapsed since creation, and the secondary
 * row is hidden unless HasSecondaryStatus is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace UIComponents.Models
{
    /// <summary>
    /// Progress of a background job: a primary and an optional secondary status, each with a label
    /// and an optional "n of m" count. Reported through BackgroundWorker.ReportProgress(-1, info).
    /// </summary>
    public class ProgressInfo
    {
        /// <summary>
        /// Set when the instance is made, so reusing one object across reports keeps timing from
        /// its creation, while Create starts a fresh clock.
        /// </summary>
        private readonly DateTime _Started = DateTime.Now;

        public string PrimaryLabel { get; set; }
        public int PrimaryProgress { get; set; }
        public int PrimaryTotalWork { get; set; }
        public bool HasPrimaryStatusCount { get; set; }

        public string SecondaryLabel { get; set; }
        public int SecondaryProgress { get; set; }
        public int SecondaryTotalWork { get; set; }
        public bool HasSecondaryStatus { get; set; }
        public bool HasSecondaryStatusCount { get; set; }

        /// <summary>
        /// Time since this progress was created.
        /// </summary>
        public TimeSpan Elapsed { get { return DateTime.Now - _Started; } }

        public static ProgressInfo Create(string message)
        {
            return new ProgressInfo { PrimaryLabel = message };
        }

        public void ReportProgress(BackgroundWorker backgroundWorker)
        {
            // The percentage -1 carries no meaning here, because the whole object travels as the
            // user state. A null worker is ignored, so code running outside a worker can still
            // call this.
            if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, this);
        }

        /// <summary>
        /// Reports a plain message through the worker that raised DoWork (sender).
        /// </summary>
        public static void ReportProgress(string message, object sender)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            if (backgroundWorker != null)
                Create(message).ReportProgress(backgroundWorker);
        }

        /// <summary>
        /// Draws the progress on the given labels and bars; the taskbar may be null.
        /// </summary>
        public static void UpdateWorkProgress(ProgressInfo progressInfo, TextBlock primaryStatus, TextBlock primaryCount, ProgressBar primaryProgressBar,
            TextBlock secondaryStatus, TextBlock secondaryCount, ProgressBar secondaryProgressBar, TaskbarItemInfo taskbarItemInfo)
        {
            if (progressInfo == null)
                return;

            // Hours, minutes and seconds, e.g. 00:02:05 after 125 seconds. Days are left out, so a
            // run of 25 hours shows 01:00:00.
            string elapsed = progressInfo.Elapsed.ToString(@"hh\:mm\:ss");
            primaryStatus.Text = progressInfo.PrimaryLabel;
            // With counts, e.g. progress 3 of total 10, this shows "3 of 10  00:02:05"; without
            // counts it shows only the elapsed time.
            primaryCount.Text = progressInfo.HasPrimaryStatusCount ? string.Format("{0} of {1}  {2}", progressInfo.PrimaryProgress, progressInfo.PrimaryTotalWork, elapsed) : elapsed;
            UpdateBar(primaryProgressBar, progressInfo.PrimaryProgress, progressInfo.PrimaryTotalWork);

            Visibility secondaryVisibility = progressInfo.HasSecondaryStatus ? Visibility.Visible : Visibility.Collapsed;
            secondaryStatus.Visibility = secondaryVisibility;
            secondaryCount.Visibility = secondaryVisibility;
            secondaryProgressBar.Visibility = secondaryVisibility;
            // The secondary text and bar are written only while visible, so hidden controls keep
            // their last values.
            if (progressInfo.HasSecondaryStatus)
            {
                secondaryStatus.Text = progressInfo.SecondaryLabel;
                secondaryCount.Text = progressInfo.HasSecondaryStatusCount ? string.Format("{0} of {1}", progressInfo.SecondaryProgress, progressInfo.SecondaryTotalWork) : string.Empty;
                UpdateBar(secondaryProgressBar, progressInfo.SecondaryProgress, progressInfo.SecondaryTotalWork);
            }

            if (taskbarItemInfo != null)
            {
                if (progressInfo.PrimaryTotalWork > 0)
                {
                    taskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    // Capped at 1.0 so a count past the total still fills the taskbar: 3 of 10
                    // gives 0.3, and 12 of 10 gives 1.0.
                    taskbarItemInfo.ProgressValue = Math.Min(1.0, (double)progressInfo.PrimaryProgress / progressInfo.PrimaryTotalWork);
                }
                else
                {
                    taskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
            }
        }

        private static void UpdateBar(ProgressBar progressBar, int progress, int totalWork)
        {
            // Without a known amount of work the bar only shows that something is running.
            progressBar.IsIndeterminate = totalWork <= 0;
            if (totalWork > 0)
            {
                progressBar.Maximum = totalWork;
                // Clamped to the total, so 12 of 10 sets Value to 10 and the bar stays full
                // instead of going past its Maximum.
                progressBar.Value = Math.Min(progress, totalWork);
            }
        }
    }
}
