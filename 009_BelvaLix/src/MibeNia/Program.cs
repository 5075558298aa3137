/*
 * Startup entry point: it applies firewall rules, then, unless the instance check returns true,
 * stops any running CompanionApp processes and shows an installation form that hosts a
 * configuration control. When that control raises ConfigurationFinished, the handler closes the
 * form, which ends Application.Run, and launches CompanionApp.exe from the application's base
 * directory.
 */
using BelvaLix;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using BelvaLix.FirewallUtility;
using BelvaLix.Models;

namespace MibeNia
{
    internal static class Program
    {
        /// <summary>
        /// Set in Main before the message loop starts, so the ConfigurationFinished handler can
        /// reach the form it must close.
        /// </summary>
        private static SqlServerInstallationForm sqlServerInstallationForm;

        [STAThread]
        static void Main()
        {

            IFirewallManager firewallManager = new FirewallManager();
            firewallManager.SetUpFirewallRules();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            InstanceChecker instanceChecker = new InstanceChecker();
            // When the check returns true, Main returns without showing any window and the process
            // exits.
            if (!instanceChecker.CheckCTCA_Instance())
            {
                CloseMainApplication();
                sqlServerInstallationForm = new SqlServerInstallationForm();
                var conFig = new ConfigurationForm();
                conFig.ConfigurationFinished += ConfigurationForm_ConfigurationFinished;
                sqlServerInstallationForm.Controls.Add(conFig);
                Application.Run(sqlServerInstallationForm);
            }
           
        }

        /// <summary>
        /// Returns true only if every matching process was killed without an exception; an empty
        /// process list also yields true.
        /// </summary>
        private static bool CloseMainApplication()
        {
            try
            {
                var process = Process.GetProcessesByName("CompanionApp");
                foreach (var proc in process)
                {
                    proc.Kill();
                    // Waiting means the caller continues only after each process has actually
                    // ended.
                    proc.WaitForExit();
                    proc.Dispose();
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }


        private static void ConfigurationForm_ConfigurationFinished(object sender, EventArgs e)
        {
            // Perform actions after the settings form is finished
            if (sqlServerInstallationForm != null)
            {
                string applicationPath = AppDomain.CurrentDomain.BaseDirectory;
                sqlServerInstallationForm.Close();
                // Any failure to start the process is swallowed, so a missing executable ends
                // without any message.
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = Path.Combine(applicationPath, "CompanionApp.exe");
                    process.Start();

                }
                catch
                {

                }
            }
        }
    }
}
