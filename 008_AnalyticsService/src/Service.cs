/*
 * Windows service host that does its work on background threads. The constructor starts a database
 * cleaner thread, stores the configuration and sets the process-wide HTTP connection limit to the
 * configured value. OnStart only starts a message pump thread. That thread starts the query
 * processor thread, creates the report manager and runs a Windows Forms message loop on a hidden
 * form, and OnStop ends that loop with Application.Exit. The other lifecycle handlers log and
 * defer to the base class, and each handler logs its exceptions instead of letting them escape.
 */
using Analytics.Service.HelperClasses;
using CoreComponents.Logging;
using CoreComponents.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using UIComponents;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.UI_DACService_Interaction;
using UIComponents.Models;

namespace Analytics.Service
{
    public partial class Service : ServiceBase
    {
        #region Fields

        internal const string SERVICE_NAME = "Data Analysis Companion";
        private AutomaticReportManager serviceManagerEx;
        private static readonly string DEFAULT_REMOTE_SERVER_ADDRESS = GlobalConfigurations.Default.HomeAddress;
        private const int DEFAULT_MILLISECONDS_DELAY_INTERVAL = 5000; //ms = 5.0 seconds
        private const int DEFAULT_TARGET_PERIOD_COUNT = 12;
        private  GlobalConfigurations configurations;
        private Logger logger;
        private Thread queryProcessorThread;
        private const int DEFAULT_MINUTES_BEFORE_NEXT_AUTO_GENERATION = 1;
        private const int DEFAULT_DEADLINE = 2; //days
        private const int DEFAULT_DAYS_BEFORE_LOST = 30;
        private const string serviceResetFileName = "ServiceReset.ini";

        #endregion

        #region Constructors

        public Service( GlobalConfigurations configurations )
        {
            InitializeComponent();
            // Started before the configuration and logger are stored. It is a background thread,
            // so it never keeps the process alive on its own.
            Thread cleanerThread = new Thread(new DataBaseCleanerService().Run);
            cleanerThread.IsBackground = true;
            cleanerThread.Start();
            this.configurations = configurations;
            // ServicePointManager.DefaultConnectionLimit is process-wide, so this limit applies to
            // all HTTP connections made anywhere in the service.
            ServicePointManager.DefaultConnectionLimit = configurations.ConcurrentConnectionLimit; //set the default number of concurrent connections to the supported web server max concurrent connections
            this.logger = new Logger( "Service" );
        }

        #endregion

        #region Service Methods

        protected override void OnStart( string[] args )
        {
            try
            {
                this.logger.Info( "Starting Data Analysis Companion" );
                // OnStart returns as soon as this thread starts, so the start does not wait for
                // the message loop. Exceptions inside the pump are caught and logged by
                // RunMessagePump, not here.
                Thread messagePumpThread = new Thread( this.RunMessagePump ) { IsBackground = true };
                messagePumpThread.Start();
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Fatal( exceptionDetails );
            }
        }

        protected override void OnStop()
        {
            try
            {
                this.logger.Info( "Stopping Data Analysis Companion" );
                // Application.Exit closes the loops started by Application.Run, so the pump thread
                // leaves Application.Run and ends. The query processor and cleaner threads are not
                // stopped here.
                Application.Exit();
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Error( exceptionDetails );
            }
        }

        protected override void OnContinue()
        {
            try
            {
                this.logger.Info( "Continuing Data Analysis Companion" );
                base.OnContinue();
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Error( exceptionDetails );
            }
        }

        protected override void OnPause()
        {
            try
            {
                this.logger.Info( "Data Analysis Companion is pausing" );
                base.OnPause();
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Error( exceptionDetails );
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                this.logger.Info( "Data Analysis Companion is shutting down" );
                base.OnShutdown();
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Error( exceptionDetails );
            }
        }

        private void RunMessagePump()
        {
            try
            {
                string threadName = "Data Analysis Companion.MessagePump";
                string msg = $"Starting {threadName}";
                this.logger.Info( msg );
                // It runs the shared ServiceQueryProcessor instance and starts before the report
                // manager is built, so it keeps running even if building the manager throws.
                this.queryProcessorThread = new Thread( ServiceQueryProcessor.Instance.Run ) { IsBackground = true , Name = "DAC Query Processor" };
                this.queryProcessorThread.Start();
                this.serviceManagerEx = new AutomaticReportManager( this.configurations );
                // Application.Run blocks this thread until OnStop calls Application.Exit.
                Application.Run( new HiddenMessagePumpForm( this.serviceManagerEx ) ); //We use the form just to keep the app running in the background
            }
            catch (Exception er)
            {
                string exceptionDetails = er.ExceptionDetails(true);
                this.logger.Error( exceptionDetails );
            }
        }

        /// <summary>
        /// The true flag makes any call to this method a compile error.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions" , true )]
        private void Log( string source , string msg )
        {
            EventLog.WriteEntry( source , msg );
            string logFilename = string.Format( "{0}.log" , "Service" );
            logFilename = Path.Combine( GenericTools.GetAppLogsFolder() , logFilename );
            GenericTools.Log( msg , logFilename , true );
        }

        #endregion
    }
}
