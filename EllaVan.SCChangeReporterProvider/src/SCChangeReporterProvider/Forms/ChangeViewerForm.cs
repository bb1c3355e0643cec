/*
 * Fixed dialog that shows one task's settings through a ChangeViewerUserControl. The Close button,
 * which is also the form's cancel button, closes it, and on load the control's generate button is
 * resized.
 */
using System;
using System.Windows.Forms;
using SCMLib.TaskInfo;
using SCMLib.TaskInfo.Version2;

namespace EllaVan.SCChangeReporterProvider.Forms
{
    public class ChangeViewerForm : Form
    {
        SCMLib.TaskInfo.Version2.CTaskInfo m_taskInfo;

        public ChangeViewerForm(SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
        {
            InitializeComponent();
            m_taskInfo = taskInfo;

            // If the control rejects the task info, Close is called from the constructor itself.
            if (!_changeViewerUserControl.InitializeData(m_taskInfo))
                Close();
        }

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
            this._closeBtn = new System.Windows.Forms.Button();
            this._curSettingsLabel = new System.Windows.Forms.Label();
            this.horizLine1 = new EllaVanLib.HorizLine();
            this._changeViewerUserControl = new SCMLib.Forms.ChangeViewerUserControl();
            this.SuspendLayout();
            // 
            // _closeBtn
            // 
            this._closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._closeBtn.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._closeBtn.Location = new System.Drawing.Point(306, 254);
            this._closeBtn.Name = "_closeBtn";
            this._closeBtn.Size = new System.Drawing.Size(80, 23);
            this._closeBtn.TabIndex = 20;
            this._closeBtn.Text = "Close";
            this._closeBtn.UseVisualStyleBackColor = true;
            this._closeBtn.Click += new EventHandler((sender, args) => Close());
            // 
            // _curSettingsLabel
            // 
            this._curSettingsLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._curSettingsLabel.Location = new System.Drawing.Point(11, 12);
            this._curSettingsLabel.Name = "_curSettingsLabel";
            this._curSettingsLabel.Size = new System.Drawing.Size(375, 32);
            this._curSettingsLabel.TabIndex = 1;
            this._curSettingsLabel.Text = "Generate a report containing information about changes and the state of Domain C" +
                "ontroller settings";
            // 
            // horizLine1
            // 
            this.horizLine1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.horizLine1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.horizLine1.Location = new System.Drawing.Point(14, 235);
            this.horizLine1.Name = "horizLine1";
            this.horizLine1.Size = new System.Drawing.Size(372, 13);
            this.horizLine1.TabIndex = 37;
            this.horizLine1.Text = "horizLine1";
            // 
            // _changeViewerUserControl
            // 
            this._changeViewerUserControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._changeViewerUserControl.Location = new System.Drawing.Point(11, 55);
            this._changeViewerUserControl.Name = "_changeViewerUserControl";
            this._changeViewerUserControl.Size = new System.Drawing.Size(375, 197);
            this._changeViewerUserControl.TabIndex = 10;
            // 
            // ChangeViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeBtn;
            this.ClientSize = new System.Drawing.Size(399, 290);
            this.Controls.Add(this.horizLine1);
            this.Controls.Add(this._changeViewerUserControl);
            this.Controls.Add(this._closeBtn);
            this.Controls.Add(this._curSettingsLabel);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeViewerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "View Settings";
            this.Load += delegate(object sender, EventArgs e) {
                this._changeViewerUserControl.btnGenerate.Size = new System.Drawing.Size(132, 25); };

            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button _closeBtn;
        private System.Windows.Forms.Label _curSettingsLabel;
        private System.ComponentModel.IContainer components;
        private SCMLib.Forms.ChangeViewerUserControl _changeViewerUserControl;
        private EllaVanLib.HorizLine horizLine1;
    }
}
