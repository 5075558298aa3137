using System.Drawing;
using System.Windows.Forms;

namespace MibeNia
{
    /// <summary>
    /// Main window of the setup tool; Program adds the ConfigurationForm page to it.
    /// </summary>
    public class SqlServerInstallationForm : Form
    {
        public SqlServerInstallationForm()
        {
            BackColor = Color.FromArgb(248, 250, 252);
            ClientSize = new Size(900, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DAC - SQL Server installation";
        }
    }
}
