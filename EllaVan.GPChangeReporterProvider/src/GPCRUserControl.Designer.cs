using System;
using System.Windows.Forms;
using sessioninterfaces;

namespace EllaVan.GPChangeReporterProvider
	{
	partial class GPCRUserControl
		{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
			{
			// The page subscribed to the shared TaskSettings event in its constructor.
			if (disposing)
				ADCRLib.AdcrProviderPages.CommonProviderData.TaskSettings.Updated -= new EventHandler(OnTaskUpdated);
			if (disposing && (components != null))
				{
				components.Dispose();
				}
			base.Dispose(disposing);
			}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
			{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GPCRUserControl));
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cbEnable = new System.Windows.Forms.CheckBox();
            this.linkLabelWithoutSupportLicense = new System.Windows.Forms.LinkLabel();
            this._MailRecipientsUserControl = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.panelMainPageUI = new System.Windows.Forms.Panel();
            this.auditWizardUserControl = new ADCRLib.Controls.ProviderPageContols.AuditWizardUserControl();
            this.cb_use_Agents = new System.Windows.Forms.CheckBox();
            this.changeViewerUserControl1 = new ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl();
            this.advancedOptionsUserControl1 = new ADCRLib.Controls.ProviderPageContols.AdvancedOptionsUserControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelMainPageUI.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(93, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(672, 44);
            this.label2.TabIndex = 109;
            this.label2.Text = "EllaVan Group Policy Change Reporter";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.label3.Location = new System.Drawing.Point(77, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(221, 21);
            this.label3.TabIndex = 108;
            this.label3.Text = "EllaVan Change Reporter ";
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(149, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(669, 2);
            this.label1.TabIndex = 107;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(23, 74);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 106;
            this.pictureBox1.TabStop = false;
            // 
            // cbEnable
            // 
            this.cbEnable.AutoSize = true;
            this.cbEnable.Font = new System.Drawing.Font("Tahoma", 9F);
            this.cbEnable.ForeColor = System.Drawing.Color.Black;
            this.cbEnable.Location = new System.Drawing.Point(81, 156);
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.Size = new System.Drawing.Size(224, 19);
            this.cbEnable.TabIndex = 112;
            this.cbEnable.Text = "Enable Group Policy Change Reporter";
            this.cbEnable.UseVisualStyleBackColor = true;
            this.cbEnable.Click += new System.EventHandler(delegate(object sender, EventArgs e)
{
    if(cbEnable.Checked)
                        {
                        EllaVanLib.TaskScheduler.Task _task = 
                            ((EllaVan.ChangeReporterConfigurator.ProviderReference)formView.ClientProxy).ScheduleTask;
                        if ((_task.Flags & EllaVanLib.TaskScheduler.TaskFlags.Managed) == EllaVanLib.TaskScheduler.TaskFlags.Managed)
                            {
                            string agent_name = ADCRLib.ADCR_Methods.ApplicationName.EllaVanGPOAgent;
                            MessageBox.Show(
    string.Format( ADCRLib.My.Resources.GPcrEnableProviderErrorMessage, agent_name,  "EllaVan Change Reporter "),
                                                ADCRLib.My.Resources.MainCaption,
                                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // remove managed flag 
                          
                            _task.Flags &= ~EllaVanLib.TaskScheduler.TaskFlags.Managed;
                           
                            string object_user_name = ((EllaVan.ChangeReporterConfigurator.ManagedObject)((EllaVan.ChangeReporterConfigurator.ProviderReference)(this.formView.ClientProxy)).ManagedObject).CurrentAccountName;
                            string object_password = ((EllaVan.ChangeReporterConfigurator.ManagedObject)((EllaVan.ChangeReporterConfigurator.ProviderReference)(formView.ClientProxy)).ManagedObject).CurrentAccountPassword;
                            _task.Flags &= ~EllaVanLib.TaskScheduler.TaskFlags.Managed;
                            _task.SetAccountInformation(object_user_name, object_password);
                            _task.Save();
                         

                            _task.Close();

                            }
                        }
    DoUpdateDisabledControls();
    _ProviderConfigurator.Configuration.EnableProvider = cbEnable.Checked;
    cb_use_Agents.Enabled = cbEnable.Checked;

    SaveConfig();
});
            // 
            // linkLabelWithoutSupportLicense
            // 
            this.linkLabelWithoutSupportLicense.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabelWithoutSupportLicense.ForeColor = System.Drawing.Color.Black;
            this.linkLabelWithoutSupportLicense.Location = new System.Drawing.Point(80, 183);
            this.linkLabelWithoutSupportLicense.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabelWithoutSupportLicense.Name = "linkLabelWithoutSupportLicense";
            this.linkLabelWithoutSupportLicense.Size = new System.Drawing.Size(738, 239);
            this.linkLabelWithoutSupportLicense.TabIndex = 113;
            this.linkLabelWithoutSupportLicense.Visible = false;
            this.linkLabelWithoutSupportLicense.LinkClicked += new LinkLabelLinkClickedEventHandler(delegate(object sender, LinkLabelLinkClickedEventArgs e){

            if (e.Link.Name == ADCRLib.My.Resources.EllaVanTSC_EX)
            {
                Shared_Methods.RunEllaVanSalesURL(((EllaVan.ChangeReporterProviderInterfaces.IChangeReporterWebPresenter)(((EllaVan.ChangeReporterConfigurator.ProviderReference)(formView.ClientProxy)).ProviderInterfaces)).WebCode);
            }


            if (e.Link.Name == ADCRLib.My.Resources.WhereToBuy)
            {
                Shared_Methods.RunEllaVanOrderSupportURL(ADCRLib.My.Resources.GPO);
            }

});
            // 
            // _MailRecipientsUserControl
            // 
            this._MailRecipientsUserControl.BackColor = System.Drawing.Color.White;
            this._MailRecipientsUserControl.Location = new System.Drawing.Point(81, 191);
            this._MailRecipientsUserControl.Name = "_MailRecipientsUserControl";
            this._MailRecipientsUserControl.Size = new System.Drawing.Size(715, 218);
            this._MailRecipientsUserControl.TabIndex = 111;
            // 
            // panelMainPageUI
            // 
            this.panelMainPageUI.Controls.Add(this.auditWizardUserControl);
            this.panelMainPageUI.Controls.Add(this.cb_use_Agents);
            this.panelMainPageUI.Controls.Add(this.changeViewerUserControl1);
            this.panelMainPageUI.Controls.Add(this.advancedOptionsUserControl1);
            this.panelMainPageUI.Location = new System.Drawing.Point(46, 403);
            this.panelMainPageUI.Name = "panelMainPageUI";
            this.panelMainPageUI.Size = new System.Drawing.Size(784, 307);
            this.panelMainPageUI.TabIndex = 135;
            // 
            // auditWizardUserControl
            // 
            this.auditWizardUserControl.BackColor = System.Drawing.Color.Transparent;
            this.auditWizardUserControl.Icon = ((System.Drawing.Image)(resources.GetObject("auditWizardUserControl.Icon")));
            this.auditWizardUserControl.Location = new System.Drawing.Point(30, 20);
            this.auditWizardUserControl.Name = "auditWizardUserControl";
            this.auditWizardUserControl.Size = new System.Drawing.Size(745, 66);
            this.auditWizardUserControl.TabIndex = 132;
            // 
            // cb_use_Agents
            // 
            this.cb_use_Agents.AutoSize = true;
            this.cb_use_Agents.Enabled = false;
            this.cb_use_Agents.Font = new System.Drawing.Font("Tahoma", 9F);
            this.cb_use_Agents.ForeColor = System.Drawing.Color.Black;
            this.cb_use_Agents.Location = new System.Drawing.Point(37, 3);
            this.cb_use_Agents.Name = "cb_use_Agents";
            this.cb_use_Agents.Size = new System.Drawing.Size(454, 19);
            this.cb_use_Agents.TabIndex = 111;
            this.cb_use_Agents.Text = "Use Ellavan Active Directory Change Reporter Agent (EllaVanADChangeReporterAgent)" +
                "";
            this.cb_use_Agents.UseVisualStyleBackColor = true;
            this.cb_use_Agents.Visible = false;
            // 
            // changeViewerUserControl1
            // 
            this.changeViewerUserControl1.BackColor = System.Drawing.Color.White;
            this.changeViewerUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("changeViewerUserControl1.Icon")));
            this.changeViewerUserControl1.Location = new System.Drawing.Point(30, 94);
            this.changeViewerUserControl1.Name = "changeViewerUserControl1";
            this.changeViewerUserControl1.Size = new System.Drawing.Size(745, 93);
            this.changeViewerUserControl1.TabIndex = 133;
            // 
            // advancedOptionsUserControl1
            // 
            this.advancedOptionsUserControl1.BackColor = System.Drawing.Color.White;
            this.advancedOptionsUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("advancedOptionsUserControl1.Icon")));
            this.advancedOptionsUserControl1.Location = new System.Drawing.Point(30, 199);
            this.advancedOptionsUserControl1.Name = "advancedOptionsUserControl1";
            this.advancedOptionsUserControl1.Size = new System.Drawing.Size(745, 66);
            this.advancedOptionsUserControl1.TabIndex = 134;
            // 
            // GPCRUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._MailRecipientsUserControl);
            this.Controls.Add(this.panelMainPageUI);
            this.Controls.Add(this.cbEnable);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.linkLabelWithoutSupportLicense);
            this.Name = "GPCRUserControl";
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(747, 556);
            this.Controls.SetChildIndex(this.linkLabelWithoutSupportLicense, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.cbEnable, 0);
            this.Controls.SetChildIndex(this.panelMainPageUI, 0);
            this.Controls.SetChildIndex(this._MailRecipientsUserControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelMainPageUI.ResumeLayout(false);
            this.panelMainPageUI.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

			}

		#endregion
      
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox cbEnable;
        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl _MailRecipientsUserControl;
        private System.Windows.Forms.LinkLabel linkLabelWithoutSupportLicense;
        private System.Windows.Forms.Panel panelMainPageUI;
        private ADCRLib.Controls.ProviderPageContols.AuditWizardUserControl auditWizardUserControl;
        private System.Windows.Forms.CheckBox cb_use_Agents;
        private ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl changeViewerUserControl1;
        private ADCRLib.Controls.ProviderPageContols.AdvancedOptionsUserControl advancedOptionsUserControl1;



		}
	}
