namespace UIComponents.Components
{
    partial class WeeklyReportViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlweeklyRangePanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.cboWeeklyRangeComboBox = new System.Windows.Forms.ComboBox();
            this.pnlWeeklyPanel = new System.Windows.Forms.Panel();
            this.pnlweeklyRangePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlweeklyRangePanel
            // 
            this.pnlweeklyRangePanel.Controls.Add(this.label1);
            this.pnlweeklyRangePanel.Controls.Add(this.cboWeeklyRangeComboBox);
            this.pnlweeklyRangePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlweeklyRangePanel.Location = new System.Drawing.Point(0, 0);
            this.pnlweeklyRangePanel.Name = "pnlweeklyRangePanel";
            this.pnlweeklyRangePanel.Size = new System.Drawing.Size(1398, 64);
            this.pnlweeklyRangePanel.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(126, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Week Range";
            // 
            // cboWeeklyRangeComboBox
            // 
            this.cboWeeklyRangeComboBox.DisplayMember = "week_display";
            this.cboWeeklyRangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboWeeklyRangeComboBox.FormattingEnabled = true;
            this.cboWeeklyRangeComboBox.Location = new System.Drawing.Point(175, 17);
            this.cboWeeklyRangeComboBox.Name = "cboWeeklyRangeComboBox";
            this.cboWeeklyRangeComboBox.Size = new System.Drawing.Size(382, 28);
            this.cboWeeklyRangeComboBox.TabIndex = 0;
            this.cboWeeklyRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.cboWeeklyRangeComboBox_SelectedIndexChanged);
            // 
            // pnlWeeklyPanel
            // 
            this.pnlWeeklyPanel.Location = new System.Drawing.Point(5, 70);
            this.pnlWeeklyPanel.Name = "pnlWeeklyPanel";
            this.pnlWeeklyPanel.Size = new System.Drawing.Size(1393, 512);
            this.pnlWeeklyPanel.TabIndex = 1;
            // 
            // WeeklyReportViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlWeeklyPanel);
            this.Controls.Add(this.pnlweeklyRangePanel);
            this.Name = "WeeklyReportViewer";
            this.Size = new System.Drawing.Size(1398, 582);
            this.Load += new System.EventHandler(this.WeeklyReportViewer_Load);
            this.pnlweeklyRangePanel.ResumeLayout(false);
            this.pnlweeklyRangePanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlweeklyRangePanel;
        private System.Windows.Forms.Panel pnlWeeklyPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cboWeeklyRangeComboBox;
    }
}
