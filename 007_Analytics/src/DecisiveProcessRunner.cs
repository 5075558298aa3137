/*
 * Starts a Python interpreter with the given arguments in a working directory and blocks the
 * calling thread until that process exits. The constructor stores the settings. ExecuteCommand
 * builds the process, attaches asynchronous line readers to both output streams, and waits on a
 * reset event that the Exited handler sets. The running process is exposed through the Process
 * property, so another thread can watch it or stop it.
 */
using System.Diagnostics;
using System.Threading;
using System;
using CoreComponents.Logging;

namespace Analytics
{
    public class DecisiveProcessRunner
    {
        Logger logger = new Logger("DecisiveProcessRunner");
        private string _dir;
        private string _commandArgs;
        private string _pythonInterpreter;

        public Process Process { get; protected set; }

        public DecisiveProcessRunner(string dir, string pythonInterpreter, string commandArgs)
        {
            _dir = dir;
            _commandArgs = commandArgs;
            _pythonInterpreter = pythonInterpreter;
        }

        public void ExecuteCommand()
        {
            ManualResetEvent mre = new ManualResetEvent(false);

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = _pythonInterpreter,
                    Arguments = _commandArgs,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = _dir
                };

                // EnableRaisingEvents must be true or Exited never fires, so the event is never
                // set and WaitOne below never returns.
                Process = new Process() { EnableRaisingEvents = true, StartInfo = startInfo };

                Process.ErrorDataReceived += Process_ErrorDataReceived;
                Process.OutputDataReceived += Process_OutputDataReceived;
                Process.Exited += (sender, e) => mre.Set();

                Process.Start();
                // Asynchronous reading can only begin after Start; it keeps both redirected pipes
                // drained and passes each line to the two data handlers.
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();

                // The event is set when the process exits, so this call blocks until then; run it on a dedicated thread
                // and stop the process through Process.
                mre.WaitOne();
            }
            catch (Exception)
            {
            }
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }
    }
}
