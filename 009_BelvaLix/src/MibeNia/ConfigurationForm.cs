/*
 * WinForms setup page built in code. Configure runs on a worker thread and takes these steps in
 * order: look up the instance id in the registry; run the chosen SQL Server setup if no id is
 * registered; write the fixed TCP port into the instance's registry keys; restart its service;
 * test a connection through InstanceChecker. The outcome, or any exception from these steps, is
 * shown through messageControl. The configured field holds the last result, so acknowledging the
 * message raises ConfigurationFinished only after a success.
 */
using BelvaLix;
using BelvaLix.Models;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Drawing;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MibeNia
{
    /// <summary>
    /// Setup page: installs the product's SQL Server instance from the setup file the user picks (when
    /// it is not installed yet), gives it its fixed TCP port and checks that it answers. The outcome is
    /// shown in a ConfigurationMessageControl over the page; ConfigurationFinished is raised once a
    /// successful configuration has been acknowledged.
    /// </summary>
    public class ConfigurationForm : UserControl
    {
        /// <summary>
        /// Raised from MessageControl_Acknowledged, and only while configured is true.
        /// </summary>
        public event EventHandler ConfigurationFinished;

        /// <summary>
        /// Full key name with its hive, as Registry.GetValue and SetValue require.
        /// </summary>
        private const string SqlServerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server";

        private readonly TextBox setupFileTextBox;
        private readonly Button browseButton;
        private readonly Button configureButton;
        private readonly Label statusLabel;
        private readonly ConfigurationMessageControl messageControl;
        /// <summary>
        /// Assigned only when a run returns. A run that throws leaves the previous value in place.
        /// </summary>
        private bool configured;

        public ConfigurationForm()
        {
            BackColor = Color.FromArgb(248, 250, 252);
            Dock = DockStyle.Fill;
            Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point);

            // Rows: title, intro, instance, port, setup file, a stretching filler (100 percent),
            // then status with the Configure button.
            var layout = new TableLayoutPanel
            {
                ColumnCount = 3,
                Dock = DockStyle.Fill,
                Padding = new Padding(28, 20, 28, 18),
                RowCount = 7
            };
            // Fixed 120 px label column, a middle column that takes the remaining width, and a 140
            // px button column.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            var titleLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point),
                ForeColor = Color.FromArgb(15, 23, 42),
                Text = "Database server setup",
                TextAlign = ContentAlignment.MiddleLeft
            };
            var introLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(51, 65, 85),
                Text = $"The database server instance {DeploymentDefaults.SqlServerInstanceName} is not installed on this computer " +
                    $"or does not answer. Choose the SQL Server setup file, then Configure: the instance is installed if it is " +
                    $"missing and set to listen on TCP port {DeploymentDefaults.SqlServerPort}."
            };

            setupFileTextBox = new TextBox { Dock = DockStyle.Fill };
            browseButton = new Button { Dock = DockStyle.Fill, Text = "Browse..." };
            browseButton.Click += BrowseButton_Click;

            statusLabel = new Label { AutoSize = false, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            configureButton = new Button
            {
                BackColor = Color.FromArgb(37, 99, 235),
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold, GraphicsUnit.Point),
                ForeColor = Color.White,
                Text = "Configure",
                UseVisualStyleBackColor = false
            };
            configureButton.FlatAppearance.BorderSize = 0;
            configureButton.Click += ConfigureButton_Click;

            layout.Controls.Add(titleLabel, 0, 0);
            layout.SetColumnSpan(titleLabel, 3);
            layout.Controls.Add(introLabel, 0, 1);
            layout.SetColumnSpan(introLabel, 3);
            layout.Controls.Add(FieldLabel("Instance:"), 0, 2);
            layout.Controls.Add(FieldLabel(DeploymentDefaults.SqlServerInstanceName), 1, 2);
            layout.Controls.Add(FieldLabel("TCP port:"), 0, 3);
            layout.Controls.Add(FieldLabel(DeploymentDefaults.SqlServerPort.ToString()), 1, 3);
            layout.Controls.Add(FieldLabel("Setup file:"), 0, 4);
            layout.Controls.Add(setupFileTextBox, 1, 4);
            layout.Controls.Add(browseButton, 2, 4);
            layout.Controls.Add(statusLabel, 0, 6);
            layout.SetColumnSpan(statusLabel, 2);
            layout.Controls.Add(configureButton, 2, 6);

            messageControl = new ConfigurationMessageControl();
            messageControl.Acknowledged += MessageControl_Acknowledged;

            // Added before layout, so messageControl is first in the z-order and sits above the
            // page when shown.
            Controls.Add(messageControl);
            Controls.Add(layout);
        }

        private static Label FieldLabel(string text)
        {
            return new Label { AutoSize = false, Dock = DockStyle.Fill, Text = text, TextAlign = ContentAlignment.MiddleLeft };
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // The filter limits the choice to .exe files. Cancelling leaves the text box as it
            // was.
            using (var dialog = new OpenFileDialog { Filter = "SQL Server setup (*.exe)|*.exe" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    setupFileTextBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Both buttons stay disabled until finally, so a second run cannot start while one is in
        /// progress.
        /// </summary>
        private async void ConfigureButton_Click(object sender, EventArgs e)
        {
            configureButton.Enabled = false;
            browseButton.Enabled = false;
            statusLabel.Text = "Configuring the database server, this can take several minutes...";
            // The path is read here on the UI thread because the worker must not touch controls.
            string setupFile = setupFileTextBox.Text.Trim();
            try
            {
                // Task.Run keeps the window responsive during a setup that can take minutes. After
                // the await, the code continues on the UI thread, where messageControl can be
                // updated.
                configured = await Task.Run(() => Configure(setupFile));
                if (configured)
                {
                    messageControl.ShowMessage("Database server ready",
                        $"The instance {DeploymentDefaults.SqlServerInstanceName} answers on TCP port {DeploymentDefaults.SqlServerPort}.",
                        ConfigurationMessageKind.Information);
                }
                else
                {
                    // Configure returned false: the instance is registered and its port is set,
                    // but the connection test failed.
                    messageControl.ShowMessage("Database server does not answer",
                        $"The instance {DeploymentDefaults.SqlServerInstanceName} is configured but does not answer on TCP port " +
                        $"{DeploymentDefaults.SqlServerPort}. Check its service and try again.",
                        ConfigurationMessageKind.Warning);
                }
            }
            catch (Exception ex)
            {
                // Covers every step: a missing setup file, a setup exit code, a missing
                // registration, registry access and service timeouts.
                messageControl.ShowMessage("Configuration failed", ex.Message, ConfigurationMessageKind.Error);
            }
            finally
            {
                // The buttons are enabled again whatever the outcome, so the user can retry or
                // pick another setup file.
                statusLabel.Text = string.Empty;
                configureButton.Enabled = true;
                browseButton.Enabled = true;
            }
        }

        private void MessageControl_Acknowledged(object sender, EventArgs e)
        {
            // After a warning or an error, acknowledging raises nothing.
            if (configured)
            {
                ConfigurationFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private static bool Configure(string setupFile)
        {
            // If the instance is already registered, setup is skipped and the setup file may be
            // left empty.
            string instanceId = GetInstanceId();
            if (instanceId == null)
            {
                Install(setupFile);
                // The registry is read again because setup exiting with 0 is not taken as proof
                // the instance exists.
                instanceId = GetInstanceId()
                    ?? throw new InvalidOperationException($"SQL Server setup ended but the instance {DeploymentDefaults.SqlServerInstanceName} is not registered.");
            }
            SetFixedPort(instanceId);
            // Returns false instead of throwing when the instance does not answer, and the caller
            // shows a warning for that.
            return new InstanceChecker().CheckCTCA_Instance();
        }

        /// <summary>
        /// The instance id (like MSSQL14.CTCA_DB_SERVER) that SQL Server registers for the instance name, or null.
        /// </summary>
        private static string GetInstanceId()
        {
            // GetValue returns null when the key or value is missing. The as string cast also
            // gives null for a value that is not a string.
            return Registry.GetValue(SqlServerKey + @"\Instance Names\SQL", DeploymentDefaults.SqlServerInstanceName, null) as string;
        }

        private static void Install(string setupFile)
        {
            // The setup file is checked only at this point, when an install is actually needed.
            if (string.IsNullOrEmpty(setupFile))
            {
                throw new InvalidOperationException($"The instance {DeploymentDefaults.SqlServerInstanceName} is not installed: choose the SQL Server setup file first.");
            }

            // Installs only the database engine under the fixed instance name, gives sysadmin to
            // the local Administrators group and turns TCP on.
            var startInfo = new ProcessStartInfo(setupFile,
                $"/ACTION=Install /UIMODE=Normal /FEATURES=SQLEngine /INSTANCENAME={DeploymentDefaults.SqlServerInstanceName} " +
                "/SQLSYSADMINACCOUNTS=\"BUILTIN\\Administrators\" /TCPENABLED=1")
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                // Any non-zero exit code is treated as a failure and ends the run with an
                // exception.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"SQL Server setup ended with exit code {process.ExitCode}.");
                }
            }
        }

        private static void SetFixedPort(string instanceId)
        {
            // For instance id I, the key is SqlServerKey\I\MSSQLServer\SuperSocketNetLib\Tcp.
            string tcpKey = $@"{SqlServerKey}\{instanceId}\MSSQLServer\SuperSocketNetLib\Tcp";
            // An int is written as a DWORD value, which turns on the TCP protocol.
            Registry.SetValue(tcpKey, "Enabled", 1);
            // Clearing TcpDynamicPorts stops a dynamic port from being used alongside the fixed
            // one. TcpPort is written as a string value.
            Registry.SetValue(tcpKey + @"\IPAll", "TcpDynamicPorts", string.Empty);
            Registry.SetValue(tcpKey + @"\IPAll", "TcpPort", DeploymentDefaults.SqlServerPort.ToString());

            // The port is read when the service starts.
            using (var service = new ServiceController("MSSQL$" + DeploymentDefaults.SqlServerInstanceName))
            {
                // The service is stopped only if it is running or in another non-stopped state.
                // WaitForStatus throws once one minute has passed.
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                }
                // MSSQL$ followed by the instance name is the service of a named instance. If it
                // does not reach Running within a minute, the timeout is reported as a failed
                // configuration.
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
            }
        }
    }
}
