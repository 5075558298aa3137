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
        public WebAppService()
        {
            this.ServiceName = "JalvaLin";
        }

        protected override void OnStart(string[] args)
        {
            Thread processingThread = new Thread(new FileProcessor().ProcessFiles) { IsBackground = true };
            processingThread.Start();
        }

        protected override void OnStop()
        {
            // ProcessFiles catches every exception, a thread abort as well, and starts over, so
            // its thread never ends. Once the service host has returned from here, this
            // foreground thread ends the process.
            new Thread(() =>
            {
                Thread.Sleep(1000);
                Environment.Exit(0);
            }).Start();
        }
    }
}
