/*
 * Builds a fixed audit-setup panel of labels, arrow images, a link and one checkbox, and relays
 * the checkbox state to subscribers. InitializeComponent wires the checkbox's CheckedChanged to
 * the private delegate behind CheckBoxStateChangedEvent and passes the current Checked value.
 * InitializeCBoxAuditState sets the checkbox from an SCConfiguration. Because changing Checked
 * raises CheckedChanged, only subscribers added before that call hear its result.
 */
using System;
using System.Windows.Forms;
using SCMLib;

namespace EllaVan.SCChangeReporterProvider.Forms
{
    /// <summary>
    /// Panel explaining audit setup. The automatic-configuration checkbox reports each change
    /// through CheckBoxStateChangedEvent.
    /// </summary>
    public class ConfigureAuditUserControl : UserControl
    {
        public ConfigureAuditUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer container is released only when disposing is true, and base disposal runs
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Checked is set to true before the CheckedChanged handler is attached, so building the
        /// control raises no state event.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureAuditUserControl));
            this._configureAuditLbl = new System.Windows.Forms.Label();
            this._configureManuallyLbl = new System.Windows.Forms.Label();
            this._UseAgentsDescriptionLbl = new System.Windows.Forms.Label();
            this._manuallyStepLbl1 = new System.Windows.Forms.Label();
            this._manuallyStepLbl2 = new System.Windows.Forms.Label();
            this._manuallyStepLbl3 = new System.Windows.Forms.Label();
            this._automaticallyCBox = new System.Windows.Forms.CheckBox();
            this._configureAutomaticallyLbl = new System.Windows.Forms.Label();
            this._automaticallyDescriptionLbl = new System.Windows.Forms.Label();
            this._automaticallyStepLbl1 = new System.Windows.Forms.Label();
            this._automaticallyStepLbl2 = new System.Windows.Forms.Label();
            this._achieveTargetLbl = new System.Windows.Forms.LinkLabel();
            this._arrow1PictBox = new System.Windows.Forms.PictureBox();
            this._arrow2PictBox = new System.Windows.Forms.PictureBox();
            this._arrow3PictBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._arrow1PictBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._arrow2PictBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._arrow3PictBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _configureAuditLbl
            // 
            this._configureAuditLbl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._configureAuditLbl.Location = new System.Drawing.Point(0, 0);
            this._configureAuditLbl.Name = "_configureAuditLbl";
            this._configureAuditLbl.Size = new System.Drawing.Size(424, 51);
            this._configureAuditLbl.TabIndex = 0;
            this._configureAuditLbl.Text = "In order for Ellavan Change Reporter provider to function properly, make sure aud" +
                "it is configured on your Domain Controllers.";
            // 
            // _configureManuallyLbl
            // 
            this._configureManuallyLbl.AutoSize = true;
            this._configureManuallyLbl.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._configureManuallyLbl.Location = new System.Drawing.Point(30, 54);
            this._configureManuallyLbl.Name = "_configureManuallyLbl";
            this._configureManuallyLbl.Size = new System.Drawing.Size(231, 20);
            this._configureManuallyLbl.TabIndex = 1;
            this._configureManuallyLbl.Text = "Configure Audit Manually";
            // 
            // _UseAgentsDescriptionLbl
            // 
            this._UseAgentsDescriptionLbl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._UseAgentsDescriptionLbl.Location = new System.Drawing.Point(31, 82);
            this._UseAgentsDescriptionLbl.Name = "_UseAgentsDescriptionLbl";
            this._UseAgentsDescriptionLbl.Size = new System.Drawing.Size(359, 35);
            this._UseAgentsDescriptionLbl.TabIndex = 2;
            this._UseAgentsDescriptionLbl.Text = "Perform the steps below to manually configure audit on all your Domain Controller" +
                "s";
            // 
            // _manuallyStepLbl1
            // 
            this._manuallyStepLbl1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._manuallyStepLbl1.Location = new System.Drawing.Point(31, 119);
            this._manuallyStepLbl1.Name = "_manuallyStepLbl1";
            this._manuallyStepLbl1.Size = new System.Drawing.Size(135, 18);
            this._manuallyStepLbl1.TabIndex = 3;
            this._manuallyStepLbl1.Text = "For each Domain Controller";
            // 
            // _manuallyStepLbl2
            // 
            this._manuallyStepLbl2.AutoSize = true;
            this._manuallyStepLbl2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._manuallyStepLbl2.Location = new System.Drawing.Point(31, 136);
            this._manuallyStepLbl2.Name = "_manuallyStepLbl2";
            this._manuallyStepLbl2.Size = new System.Drawing.Size(96, 15);
            this._manuallyStepLbl2.TabIndex = 4;
            this._manuallyStepLbl2.Text = "Run Group Policy:";
            // 
            // _manuallyStepLbl3
            // 
            this._manuallyStepLbl3.AutoSize = true;
            this._manuallyStepLbl3.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._manuallyStepLbl3.Location = new System.Drawing.Point(31, 153);
            this._manuallyStepLbl3.Name = "_manuallyStepLbl3";
            this._manuallyStepLbl3.Size = new System.Drawing.Size(96, 15);
            this._manuallyStepLbl3.TabIndex = 5;
            this._manuallyStepLbl3.Text = "Run \'gpedit.msc\'";
            // 
            // _automaticallyCBox
            // 
            this._automaticallyCBox.AutoSize = true;
            this._automaticallyCBox.Checked = true;
            this._automaticallyCBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._automaticallyCBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._automaticallyCBox.Location = new System.Drawing.Point(34, 176);
            this._automaticallyCBox.Name = "_automaticallyCBox";
            this._automaticallyCBox.Size = new System.Drawing.Size(283, 19);
            this._automaticallyCBox.TabIndex = 6;
            this._automaticallyCBox.Text = "Configure audit automatically (recommended)";
            this._automaticallyCBox.UseVisualStyleBackColor = true;
            this._automaticallyCBox.CheckedChanged += new System.EventHandler((s, e) => { var handler = this.m_checkBoxStateChanged; if (handler != null) handler(this._automaticallyCBox.Checked); });
            // 
            // _configureAutomaticallyLbl
            // 
            this._configureAutomaticallyLbl.AutoSize = true;
            this._configureAutomaticallyLbl.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._configureAutomaticallyLbl.Location = new System.Drawing.Point(29, 208);
            this._configureAutomaticallyLbl.Name = "_configureAutomaticallyLbl";
            this._configureAutomaticallyLbl.Size = new System.Drawing.Size(143, 20);
            this._configureAutomaticallyLbl.TabIndex = 7;
            this._configureAutomaticallyLbl.Text = "Automatic Configuration";
            // 
            // _automaticallyDescriptionLbl
            // 
            this._automaticallyDescriptionLbl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._automaticallyDescriptionLbl.Location = new System.Drawing.Point(31, 235);
            this._automaticallyDescriptionLbl.Name = "_automaticallyDescriptionLbl";
            this._automaticallyDescriptionLbl.Size = new System.Drawing.Size(391, 42);
            this._automaticallyDescriptionLbl.TabIndex = 8;
            this._automaticallyDescriptionLbl.Text = StringTable.LookupString(111602024);
            // 
            // _automaticallyStepLbl1
            // 
            this._automaticallyStepLbl1.AutoSize = true;
            this._automaticallyStepLbl1.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._automaticallyStepLbl1.Location = new System.Drawing.Point(30, 273);
            this._automaticallyStepLbl1.Name = "_automaticallyStepLbl1";
            this._automaticallyStepLbl1.Size = new System.Drawing.Size(99, 20);
            this._automaticallyStepLbl1.TabIndex = 9;
            this._automaticallyStepLbl1.Text = "It will take a while...";
            // 
            // _automaticallyStepLbl2
            // 
            this._automaticallyStepLbl2.AutoSize = true;
            this._automaticallyStepLbl2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._automaticallyStepLbl2.Location = new System.Drawing.Point(31, 300);
            this._automaticallyStepLbl2.Name = "_automaticallyStepLbl2";
            this._automaticallyStepLbl2.Size = new System.Drawing.Size(392, 15);
            this._automaticallyStepLbl2.TabIndex = 10;
            this._automaticallyStepLbl2.Text = "Processing Domain Controllers automatically requires administrative privileges";
            // 
            // _achieveTargetLbl
            // 
            this._achieveTargetLbl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._achieveTargetLbl.LinkArea = new System.Windows.Forms.LinkArea(49, 87);
            this._achieveTargetLbl.Location = new System.Drawing.Point(2, 326);
            this._achieveTargetLbl.Name = "_achieveTargetLbl";
            this._achieveTargetLbl.Size = new System.Drawing.Size(420, 32);
            this._achieveTargetLbl.TabIndex = 11;
            this._achieveTargetLbl.TabStop = true;
            this._achieveTargetLbl.Text = "If you are using Windows Defender, follow the instructions from Ellavan knowledge" +
                " base to achieve target";
            this._achieveTargetLbl.UseCompatibleTextRendering = true;
            this._achieveTargetLbl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler((s,e) => {
                this._achieveTargetLbl.LinkVisited = true;
                try{System.Diagnostics.Process.Start("http://www.ellavan.com/knowledge_base.html?r=517");}catch{}});
            // 
            // _arrow1PictBox
            // 
            this._arrow1PictBox.Image = ((System.Drawing.Image)(resources.GetObject("_arrow1PictBox.Image")));
            this._arrow1PictBox.Location = new System.Drawing.Point(0, 52);
            this._arrow1PictBox.Name = "_arrow1PictBox";
            this._arrow1PictBox.Size = new System.Drawing.Size(22, 22);
            this._arrow1PictBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._arrow1PictBox.TabIndex = 12;
            this._arrow1PictBox.TabStop = false;
            // 
            // _arrow2PictBox
            // 
            this._arrow2PictBox.Image = ((System.Drawing.Image)(resources.GetObject("_arrow2PictBox.Image")));
            this._arrow2PictBox.Location = new System.Drawing.Point(0, 206);
            this._arrow2PictBox.Name = "_arrow2PictBox";
            this._arrow2PictBox.Size = new System.Drawing.Size(22, 22);
            this._arrow2PictBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._arrow2PictBox.TabIndex = 13;
            this._arrow2PictBox.TabStop = false;
            // 
            // _arrow3PictBox
            // 
            this._arrow3PictBox.Image = ((System.Drawing.Image)(resources.GetObject("_arrow3PictBox.Image")));
            this._arrow3PictBox.Location = new System.Drawing.Point(0, 271);
            this._arrow3PictBox.Name = "_arrow3PictBox";
            this._arrow3PictBox.Size = new System.Drawing.Size(22, 22);
            this._arrow3PictBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._arrow3PictBox.TabIndex = 14;
            this._arrow3PictBox.TabStop = false;
            // 
            // AuditPolicyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._arrow3PictBox);
            this.Controls.Add(this._arrow2PictBox);
            this.Controls.Add(this._arrow1PictBox);
            this.Controls.Add(this._achieveTargetLbl);
            this.Controls.Add(this._automaticallyStepLbl2);
            this.Controls.Add(this._automaticallyStepLbl1);
            this.Controls.Add(this._automaticallyDescriptionLbl);
            this.Controls.Add(this._configureAutomaticallyLbl);
            this.Controls.Add(this._automaticallyCBox);
            this.Controls.Add(this._manuallyStepLbl3);
            this.Controls.Add(this._manuallyStepLbl2);
            this.Controls.Add(this._manuallyStepLbl1);
            this.Controls.Add(this._UseAgentsDescriptionLbl);
            this.Controls.Add(this._configureManuallyLbl);
            this.Controls.Add(this._configureAuditLbl);
            this.Name = "AuditPolicyPage";
            this.Size = new System.Drawing.Size(437, 362);
            ((System.ComponentModel.ISupportInitialize)(this._arrow1PictBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._arrow2PictBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._arrow3PictBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _configureAuditLbl;
        private System.Windows.Forms.Label _configureManuallyLbl;
        private System.Windows.Forms.Label _UseAgentsDescriptionLbl;
        private System.Windows.Forms.Label _manuallyStepLbl1;
        private System.Windows.Forms.Label _manuallyStepLbl2;
        private System.Windows.Forms.Label _manuallyStepLbl3;
        private System.Windows.Forms.CheckBox _automaticallyCBox;
        private System.Windows.Forms.Label _configureAutomaticallyLbl;
        private System.Windows.Forms.Label _automaticallyDescriptionLbl;
        private System.Windows.Forms.Label _automaticallyStepLbl1;
        private System.Windows.Forms.Label _automaticallyStepLbl2;
        private System.Windows.Forms.LinkLabel _achieveTargetLbl;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox _arrow1PictBox;
        private System.Windows.Forms.PictureBox _arrow2PictBox;
        private System.Windows.Forms.PictureBox _arrow3PictBox;
        /// <summary>
        /// Handlers are stored in m_checkBoxStateChanged, and the checkbox handler copies that
        /// delegate to a local before its null check.
        /// </summary>
        public event Action<bool> CheckBoxStateChangedEvent
        {
            add { m_checkBoxStateChanged += value; }
            remove { m_checkBoxStateChanged -= value; }
        }
        /// <summary>
        /// The checkbox is visible only when UseAgents is set. It is checked only when both
        /// UseAgents and ConfigureAuditOnServers are true. Assigning Checked raises CheckedChanged,
        /// so subscribers hear any change made here.
        /// </summary>
        public void InitializeCBoxAuditState(SCConfiguration config)
        {
            _automaticallyCBox.Visible = config.UseAgents;
            _automaticallyCBox.Checked = config.UseAgents && config.ConfigureAuditOnServers;
            // One-time override: when the flag is set and agents are in use, the box is forced on
            // and the flag is cleared, so later calls follow the configuration again.
            if (m_radioButtonSwitched && config.UseAgents)
            {
                _automaticallyCBox.Checked = true;
                m_radioButtonSwitched = false;
            }
        }


        /// <summary>
        /// Stays null until a handler subscribes, and is then invoked with the checkbox's Checked
        /// value on every change.
        /// </summary>
        private Action<bool> m_checkBoxStateChanged;
        private bool m_radioButtonSwitched;
    }
}
