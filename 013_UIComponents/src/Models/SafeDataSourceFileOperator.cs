/*
 * Reads and writes the app's data source file as JSON under two locks. A monitor on threadLock
 * orders threads within this process, and the named mutex, in the Global namespace so it spans
 * sessions, orders every process that uses the same name. Each call takes both locks, waits at
 * most 10 seconds for the mutex before throwing TimeoutException, and the single Instance is
 * created on first access.
 */
using Newtonsoft.Json;
using System;
using System.Threading;

namespace UIComponents.Models
{
    using UIComponents.HelperClasses;
    using System.IO;

    public class SafeDataSourceFileOperator
    {
        private static SafeDataSourceFileOperator _safeDataSourceFileReader;
        private const string MutexName = @"Global\datasourcefilemutex";
        private object threadLock = new object();
        private SafeDataSourceFileOperator() { }
        public static SafeDataSourceFileOperator Instance
        {
            get
            {
                if (_safeDataSourceFileReader == null)
                {
                    _safeDataSourceFileReader = new SafeDataSourceFileOperator();
                }
                return _safeDataSourceFileReader;
            }
        }



        public DataSource ReadDataSource()
        {
            string filename = GenericTools.GetAppDataSourceFilePath();
            // A missing file returns null at once, before either lock is taken.
            if (!File.Exists(filename))
                return null;

            lock (threadLock)
            {
                bool createdNew;
                using (var mutex = new Mutex(initiallyOwned: false, name: MutexName, out createdNew))
                {
                    try
                    {
                        if (!mutex.WaitOne(TimeSpan.FromSeconds(10), false))
                        {
                            throw new TimeoutException("Could not acquire process-level file lock.");
                        }
                        // FileShare.Read lets other readers open the file at the same time, but
                        // writers are refused while it is open.
                        using (var readStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(readStream))
                            {
                                string serializedDataSource = streamReader.ReadToEnd();
                                // Returns from inside the try, so the finally block still releases
                                // the mutex before the value reaches the caller.
                                return JsonConvert.DeserializeObject<DataSource>(serializedDataSource);
                            }
                        }
                    }
                    finally { mutex.ReleaseMutex(); }
                }
            }
           
        }

        public void WriteDataSource(DataSource dataSource)
        {
            string filename = GenericTools.GetAppDataSourceFilePath();
            // Serializing before taking the locks keeps the time the locks are held short.
            string serializedDataSource = JsonConvert.SerializeObject(dataSource);

            lock (threadLock)
            {
                bool createdNew;
                using (var mutex = new Mutex(initiallyOwned: false, name: MutexName, out createdNew))
                {
                    try
                    {
                        if (!mutex.WaitOne(TimeSpan.FromSeconds(10), false))
                        {
                            throw new TimeoutException("Could not acquire process-level file lock.");
                        }
                        // FileMode.Create empties an existing file and creates a missing one.
                        // FileShare.None blocks other handles while it writes.
                        using (var writeStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(writeStream))
                            {
                                // The file holds one JSON document followed by a line break, which
                                // ReadDataSource reads back whole.
                                streamWriter.WriteLine(serializedDataSource);
                            }
                        }
                    }
                    finally { mutex.ReleaseMutex(); }
                }
            }
        }

    }
}
