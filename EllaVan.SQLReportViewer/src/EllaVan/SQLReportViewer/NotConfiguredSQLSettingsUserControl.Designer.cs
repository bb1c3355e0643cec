namespace EllaVan.SQLReportViewer
{
    using sessioninterfaces;

    using Microsoft.ManagementConsole;
    using System.Drawing;
    using System.Windows.Forms;

    public class NotConfiguredSQLSettingsUserControl : EllavanUserControl, IFormViewControl
    {
        private System.ComponentModel.IContainer components;
        private LinkLabel settingAndProfileLinkLabel = null;
        private ReportView view;
        public NotConfiguredSQLSettingsUserControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.settingAndProfileLinkLabel = new LinkLabel();
            base.SuspendLayout();
            this.settingAndProfileLinkLabel.ActiveLinkColor = Color.RoyalBlue;
            this.settingAndProfileLinkLabel.AutoSize = true;
            this.settingAndProfileLinkLabel.Font = new Font(StringDecoder.LookupString(-310031449), 9F);
            this.settingAndProfileLinkLabel.ForeColor = Color.Black;
            this.settingAndProfileLinkLabel.LinkArea = new LinkArea(75, 85);
            this.settingAndProfileLinkLabel.LinkColor = Color.Blue;
            this.settingAndProfileLinkLabel.Location = new Point(11, 160);
            this.settingAndProfileLinkLabel.Name = StringDecoder.LookupString(-310026477);
            this.settingAndProfileLinkLabel.Size = new Size(480, 21);
            this.settingAndProfileLinkLabel.TabIndex = 1;
            this.settingAndProfileLinkLabel.TabStop = true;
            this.settingAndProfileLinkLabel.Text = StringDecoder.LookupString(-310020362);
            this.settingAndProfileLinkLabel.UseCompatibleTextRendering = true;
            this.settingAndProfileLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.settingAndProfileLinkLabel_LinkClicked);
            base.AutoScaleDimensions = new SizeF(7F, 15F);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = SystemColors.ControlLightLight;
            base.Controls.Add(this.settingAndProfileLinkLabel);
            this.Font = new Font(StringDecoder.LookupString(-310031449), 9F);
            base.Name = StringDecoder.LookupString(-310020846);
            base.Size = new Size(934, 492);
            base.Controls.SetChildIndex(this.settingAndProfileLinkLabel, 0);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        public void Initialize(FormView view)
        {
            base.LicenseClickSender = view;
            this.view = (ReportView)view;
        }
        private void settingAndProfileLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.view.NotifyChanged();
        }
    }
}
