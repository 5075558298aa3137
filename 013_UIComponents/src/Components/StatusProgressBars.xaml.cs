/*
 * Shows work progress in two status labels, two count labels and two progress bars, and on a
 * window's taskbar entry when one is given. Progress comes as ProgressInfo user state from an
 * attached BackgroundWorker's ProgressChanged event, from DisplayMessage, or from Update. Each
 * path hands the info and all the display controls to ProgressInfo.UpdateWorkProgress. The latest
 * info from the worker or DisplayMessage is kept and redrawn on every tick of a one-second
 * DispatcherTimer, so the display refreshes between reports. StopCountingElapsedTime and Reset
 * clear that info and stop the timer.
 */
namespace UIComponents.Components
{
    using System;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Shell;
    using System.Windows.Threading;
    using UIComponents.Models;

    /// <summary>
    /// Interaction logic for StatusProgressBars.xaml
    /// </summary>
    public partial class StatusProgressBars : UserControl
    {
        private const double DEFAULT_TICK_INTERVAL_MILLISECONDS = 1000.0;

        private BackgroundWorker _BackgroundWorker = null;
        private DispatcherTimer _DispatcherTimer = null;

        /// <summary>
        /// Last info drawn through the worker or DisplayMessage; while null, timer ticks draw
        /// nothing.
        /// </summary>
        private ProgressInfo progressInfo;

        /// <summary>
        /// The System.ComponentModel.BackgroundWorker that publishes progress updatde to the Window that contains this component.
        /// </summary>
        public BackgroundWorker BackgroundWorker
        {
            set
            {
                // Replacing a worker while it is running throws InvalidOperationException; a null
                // or idle worker can be replaced.
                if (_BackgroundWorker != null && _BackgroundWorker.IsBusy)
                    throw new InvalidOperationException();

                _BackgroundWorker = value;

                if (_BackgroundWorker != null)
                {
                    _BackgroundWorker.ProgressChanged += this.BackgroundWorker_ProgressChanged;
                }
            }

            get { return _BackgroundWorker; }
        }

        /// <summary>
        /// TaskbarItemInfo of the window that contains this component. if not specified, the Taskbar note will not be update.
        /// </summary>
        public TaskbarItemInfo TaskbarItemInfo { get; set; }

        public StatusProgressBars()
        {
            InitializeComponent();
            _DispatcherTimer = new DispatcherTimer();
            _DispatcherTimer.Interval = TimeSpan.FromMilliseconds(DEFAULT_TICK_INTERVAL_MILLISECONDS);
            _DispatcherTimer.Tick += _DispatcherTimer_Tick;
        }

        /// <summary>
        /// Create a new UIComponents.Components.StatusProgressBars object. Specify the System.ComponentModel.BackgroundWorker and the TaskbarItemInfo. 
        /// This constructor is provided for ease of use.
        /// </summary>
        /// <param name="backgroundWorker"></param>
        /// <param name="taskbarItemInfo"></param>
        public StatusProgressBars(BackgroundWorker backgroundWorker, System.Windows.Shell.TaskbarItemInfo taskbarItemInfo) : this()
        {
            // this() has already run, so the controls and the timer exist before the worker is
            // attached.
            this.BackgroundWorker = backgroundWorker;
            this.TaskbarItemInfo = taskbarItemInfo;
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports whose UserState is null or not a ProgressInfo are ignored;
            // ProgressPercentage is never read.
            ProgressInfo newProgressInfo = e.UserState as ProgressInfo;
            if (newProgressInfo != null)
            {
                ProgressInfo.UpdateWorkProgress(newProgressInfo, lblPrimaryStatus, lblPrimaryCount, primaryProgressBar, lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, this.TaskbarItemInfo);
                progressInfo = newProgressInfo;

                // The first accepted report starts the timer, which then redraws this info every
                // second.
                if (!_DispatcherTimer.IsEnabled)
                    _DispatcherTimer.Start();
            }
        }

        public void DisplayMessage(string message)
        {
            // Null, empty or whitespace-only messages change nothing.
            if (String.IsNullOrWhiteSpace(message))
                return;

            ProgressInfo newProgressInfo = ProgressInfo.Create(message);
            ProgressInfo.UpdateWorkProgress(newProgressInfo, lblPrimaryStatus, lblPrimaryCount, primaryProgressBar, lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, this.TaskbarItemInfo);
            progressInfo = newProgressInfo;

            if (!_DispatcherTimer.IsEnabled)
                _DispatcherTimer.Start();
        }

        public void StartCountingElapsedTime()
        {
            _DispatcherTimer.Start();
        }

        public void StopCountingElapsedTime()
        {
            progressInfo = null;
            _DispatcherTimer.Stop();
        }

        public void Reset()
        {
            // Clears the stored info and stops the timer first, so no later tick redraws old
            // progress over the taskbar values set below.
            StopCountingElapsedTime();
            if(this.TaskbarItemInfo != null)
            {
                this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                this.TaskbarItemInfo.ProgressValue = 0;
            }
        }

        /// <summary>
        /// Draws the given info without storing it or starting the timer, so a running timer's next
        /// tick redraws the stored info instead.
        /// </summary>
        public void Update(ProgressInfo progressInfo)
        {
            ProgressInfo.UpdateWorkProgress(progressInfo, lblPrimaryStatus, lblPrimaryCount, primaryProgressBar, lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, this.TaskbarItemInfo);
        }

        private void _DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stays null before any report and after StopCountingElapsedTime, so a timer started
            // by StartCountingElapsedTime draws nothing until info arrives.
            if (progressInfo != null)
            {
                ProgressInfo.UpdateWorkProgress(progressInfo, lblPrimaryStatus, lblPrimaryCount, primaryProgressBar, lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, this.TaskbarItemInfo);
            }
        }
    }
}
