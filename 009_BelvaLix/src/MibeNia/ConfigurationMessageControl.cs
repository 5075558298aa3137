/*
 * Shows a title and message in an overlay that fills its parent, with a colored strip on the left
 * and an OK button. The constructor builds a fixed tree of panels and leaves the control hidden.
 * ShowMessage fills in the text, sets the wrap width, recolors by kind, then shows the control on
 * top and focuses the button. Clicking the button hides the control and then raises Acknowledged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MibeNia
{
    public enum ConfigurationMessageKind
    {
        Information,
        Warning,
        Error
    }

    public class ConfigurationMessageControl : UserControl
    {
        public event EventHandler Acknowledged;

        private readonly Panel contentPanel;
        private readonly Panel accentPanel;
        private readonly TableLayoutPanel bodyLayout;
        private readonly Panel messagePanel;
        private readonly Label titleLabel;
        private readonly Label messageLabel;
        private readonly FlowLayoutPanel buttonPanel;
        private readonly Button acknowledgeButton;

        public ConfigurationMessageControl()
        {
            BackColor = Color.FromArgb(248, 250, 252);
            Dock = DockStyle.Fill;
            // Starts hidden; only ShowMessage makes it visible.
            Visible = false;

            contentPanel = new Panel
            {
                BackColor = Color.White,
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle
            };

            accentPanel = new Panel
            {
                Dock = DockStyle.Left,
                Width = 8,
                BackColor = Color.FromArgb(217, 119, 6)
            };

            bodyLayout = new TableLayoutPanel
            {
                ColumnCount = 1,
                Dock = DockStyle.Fill,
                Padding = new Padding(28, 20, 28, 18),
                RowCount = 3
            };
            bodyLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // A fixed 36-pixel title row, a message row that takes all leftover height, and a
            // fixed 44-pixel button row.
            bodyLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            bodyLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            bodyLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            titleLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point),
                ForeColor = Color.FromArgb(15, 23, 42),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Scrolls the auto-sized message label when its wrapped text is taller than the middle
            // row.
            messagePanel = new Panel
            {
                AutoScroll = true,
                Dock = DockStyle.Fill
            };

            // A height limit of 0 leaves height unbounded, so the label wraps at the width limit
            // and grows downward; the resize handler replaces the 820 width.
            messageLabel = new Label
            {
                AutoSize = true,
                Dock = DockStyle.Top,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point),
                ForeColor = Color.FromArgb(51, 65, 85),
                MaximumSize = new Size(820, 0),
                TextAlign = ContentAlignment.TopLeft
            };

            // Right-to-left flow puts the button at the right edge of the bottom row.
            buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 8, 0, 0),
                WrapContents = false
            };

            acknowledgeButton = new Button
            {
                BackColor = Color.FromArgb(37, 99, 235),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold, GraphicsUnit.Point),
                ForeColor = Color.White,
                Size = new Size(130, 34),
                Text = "OK",
                UseVisualStyleBackColor = false
            };
            acknowledgeButton.FlatAppearance.BorderSize = 0;
            acknowledgeButton.Click += AcknowledgeButton_Click;

            messagePanel.Controls.Add(messageLabel);
            buttonPanel.Controls.Add(acknowledgeButton);

            bodyLayout.Controls.Add(titleLabel, 0, 0);
            bodyLayout.Controls.Add(messagePanel, 0, 1);
            bodyLayout.Controls.Add(buttonPanel, 0, 2);

            contentPanel.Controls.Add(bodyLayout);
            // Added after the fill layout so docking gives the strip the left edge first and the
            // layout fills what remains; reversing the order would let the layout sit under the
            // strip.
            contentPanel.Controls.Add(accentPanel);
            Controls.Add(contentPanel);

            Resize += ConfigurationMessageControl_Resize;
        }

        public void ShowMessage(string title, string message, ConfigurationMessageKind kind)
        {
            // A null title or message shows as empty text.
            titleLabel.Text = title ?? string.Empty;
            messageLabel.Text = message ?? string.Empty;
            // Sets the label's wrap width from the current layout before showing, without waiting
            // for a Resize event.
            ConfigurationMessageControl_Resize(this, EventArgs.Empty);

            ApplyKind(kind);

            Visible = true;
            BringToFront();
            // Focuses the button after showing so that keyboard input goes to it at once.
            acknowledgeButton.Focus();
        }

        public void HideMessage()
        {
            Visible = false;
        }

        private void ApplyKind(ConfigurationMessageKind kind)
        {
            // Warning, and any value not listed, falls to the default, which matches the strip
            // color set in the constructor; Information gives strip and button one color, Error
            // gives them separate ones.
            switch (kind)
            {
                case ConfigurationMessageKind.Error:
                    accentPanel.BackColor = Color.FromArgb(220, 38, 38);
                    acknowledgeButton.BackColor = Color.FromArgb(185, 28, 28);
                    break;

                case ConfigurationMessageKind.Information:
                    accentPanel.BackColor = Color.FromArgb(37, 99, 235);
                    acknowledgeButton.BackColor = Color.FromArgb(37, 99, 235);
                    break;

                default:
                    accentPanel.BackColor = Color.FromArgb(217, 119, 6);
                    acknowledgeButton.BackColor = Color.FromArgb(217, 119, 6);
                    break;
            }
        }

        private void AcknowledgeButton_Click(object sender, EventArgs e)
        {
            // Hides before raising Acknowledged, so handlers see the control already hidden and
            // can show a new message.
            HideMessage();
            Acknowledged?.Invoke(this, EventArgs.Empty);
        }

        private void ConfigurationMessageControl_Resize(object sender, EventArgs e)
        {
            // The layout's inner width minus its 28-pixel left and right padding, never below 100:
            // a 600-pixel client width gives 544, and a 120-pixel one gives 100 instead of 64.
            int width = Math.Max(100, bodyLayout.ClientSize.Width - bodyLayout.Padding.Left - bodyLayout.Padding.Right);
            messageLabel.MaximumSize = new Size(width, 0);
        }
    }
}
