/*
 * Turns files dropped into a watched folder into LocalDB databases and announces each new
 * connection string through LocalDbCreated. The FileSystemWatcher handler writes a progress file,
 * moves the file through MoveFileToAppDataFolder and queues the result. A BackgroundWorker then
 * drains that queue, running GetConnectionString and ConvertSourceDataSourceToLocalDb on each
 * path. Those two steps throw NotSupportedException here, so a derived class supplies the real
 * work. The queue, the worker's busy state and the disposed flag are all guarded by filesLock, so
 * the watcher thread, the worker and Dispose can overlap safely.
 */
using static Analytics.Service.HelperClasses.AutomaticReportManager;
using CoreComponents.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.Migration;

namespace Analytics.Service.HelperClasses
{
    /// <summary>
    /// Derived classes supply Directory, Extension and the move, connection-string and conversion
    /// steps.
    /// </summary>
    public abstract class ReportDataSource : IDisposable
    {
        public event EventHandler<LocalDbCreatedEventArgs> LocalDbCreated;

        protected DataBaseConverter dataBaseConverter;

        /// <summary>
        /// Holds paths waiting to be processed. It is read and written only under filesLock.
        /// </summary>
        protected Queue<string> FilesDetected { get; }
        public virtual string Extension { get; }

        public virtual string Directory { get; }

        private FileSystemWatcher fileSystemWatcher;

        private BackgroundWorker backgroundWorker;

        private Logger logger;

        /// <summary>
        /// Guards FilesDetected, the start of the worker and _disposed, so enqueuing, draining and
        /// disposal never interleave.
        /// </summary>
        private readonly object filesLock = new object();

        protected void OnLocalDbCreated(string localdbConnectionString)
        {
            LocalDbCreated?.Invoke(this, new LocalDbCreatedEventArgs(localdbConnectionString));
        }

        public ReportDataSource()
        {
            logger = new Logger(nameof(ReportDataSource));
            backgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = false
            };
            backgroundWorker.DoWork += ProcessFileToGetLocalDb;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            FilesDetected = new Queue<string>();
            // Directory and Extension are read during base construction, so overrides must return
            // usable values before any derived constructor body has run.
            fileSystemWatcher = new FileSystemWatcher(Directory);
            fileSystemWatcher.IncludeSubdirectories = false;
            fileSystemWatcher.Created += FileSystemWatcher_Created;
            fileSystemWatcher.Filter = Extension;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        protected virtual string MoveFileToAppDataFolder(string filepath)
        {
            return string.Empty;
        }

        public virtual string GetConnectionString(string filePath)
        {
            throw new NotSupportedException();
        }

        protected virtual string ConvertSourceDataSourceToLocalDb(string originalDbConnectionString)
        {
            throw new NotSupportedException();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restarts the worker for paths queued after its loop saw an empty queue but before it
            // finished, which RunWorkerAsync could not start while IsBusy was still true.
            lock (filesLock)
            {
                if (!_disposed && FilesDetected.Count > 0 && !backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync();
            }
        }

        private void ProcessFileToGetLocalDb(object sender, DoWorkEventArgs e)
        {
            // Drains the queue one path at a time, taking the lock only to dequeue, so the slow
            // conversion never blocks the watcher.
            while (true)
            {
                string filepath;
                lock (filesLock)
                {
                    if (FilesDetected.Count == 0)
                        break;
                    filepath = FilesDetected.Dequeue();
                }
                try
                {
                    // Extract the connection string from the file
                    string connectionstring = GetConnectionString(filepath);

                    // Convert the source data source to LocalDB
                    string localDbConnectionString = ConvertSourceDataSourceToLocalDb(connectionstring);

                    // Wait until any handle to the file is released
                    Thread.Sleep(5000);

                    // Delete the file as it is no longer needed after processing
                    File.Delete(filepath);

                    // Raise the LocalDbCreated event with the new connection string
                    OnLocalDbCreated(localDbConnectionString);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message + ex.StackTrace);
                }
            }
        }

        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Waits before touching the new file, likely so the writer can finish. This also
            // delays the watcher's event thread by five seconds for each file.
            Thread.Sleep(5000);

            // Clears any earlier progress file from the session folder, then writes a new one that
            // reports step 0 of 5.
            string progressfile = Path.Combine(GenericTools.GetSessionFolder(), "progress");
            if (File.Exists(progressfile))
            {
                File.Delete(progressfile);
            }

            ReportGenerationProgress reportGenerationProgress = new ReportGenerationProgress
            {
                taskIndex = 0,
                totalTasks = 5,
                progressMessage = "File detected, Report Generation begins shortly. Please wait..."
            };

            ProgressFileReader.WriteFile(progressfile, Newtonsoft.Json.JsonConvert.SerializeObject(reportGenerationProgress));

            // Attach the file to the application directory
            var attachedfile = MoveFileToAppDataFolder(e.FullPath);

            lock (filesLock)
            {
                // A file detected while disposal is running is dropped here instead of being
                // queued.
                if (_disposed)
                    return;

                FilesDetected.Enqueue(attachedfile);

                // Starts the worker only if it is idle. A running worker picks up the new path on
                // its next loop pass.
                if (!backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync();
            }
        }

        #region IDisposable Support
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Stops new Created events before clearing the queue. Setting _disposed under the
                // lock means neither handler can queue a path or restart the worker afterward.
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Created -= FileSystemWatcher_Created;
                fileSystemWatcher.Dispose();
                lock (filesLock)
                {
                    FilesDetected.Clear();
                    _disposed = true;
                }
                backgroundWorker.Dispose();
            }

            _disposed = true;
        }
        #endregion
    }
}
