using JalvaLin.Services;
using System;
using System.ServiceProcess;
using System.Threading;

namespace JalvaLin
{
    /// <summary>
    /// The submission processing service. FileProcessor.ProcessFiles never returns, so it runs on
    /// a background thread and OnStart returns at once.
    /// </summary>
    public class WebAppService : ServiceBase
    {
        private Thread processingThread;

        public WebAppService()
        {
            this.ServiceName = "JalvaLin";
        }

        protected override void OnStart(string[] args)
        {
            processingThread = new Thread(new FileProcessor().ProcessFiles);
            processingThread.IsBackground = true;
            processingThread.Start();
        }

        protected override void OnStop()
        {
            // ProcessFiles catches every exception, a thread abort as well, and starts over, so
            // its thread can't be ended from here; ending the process ends it.
            Environment.Exit(0);
        }
    }
}
