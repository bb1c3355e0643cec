using System;
using System.IO;
using System.Windows.Forms;

using FSCRLib;
using EllaVan;
using EllaVanLib;
using EllaVanLib.WizardFramework;
using EllaVan.ChangeReporterProviderInterfaces;
using System.ComponentModel;

namespace EllaVan.FSChangeReporterProvider
{
        // This class represents the second page in the wizard.
	public class ProviderWizardPage : WizardPage
	{
                #region Debug Configuration

                FSConfigurator m_config = new FSConfigurator();
                FSConfigurator m_SelectiveAuditConfig = new FSConfigurator();
                AdvancedDialog m_AdvancedDialog = new AdvancedDialog();

                #endregion
                
            #region OTHER INITIALIZATION

                IChangeReporterProviderClientProxy m_ClientProxy;

                public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
                        : base(wizard)
		{
                        // Save a reference to the client proxy
                        m_ClientProxy = clientProxy;

                        this.Headline = AppResources.ResourceString01();

                        InitializeComponent();

                        // Check if the console is Full
                        m_IsFull = Ellavan.ADA.Common.AD_Utils.IsFullVersion(AppResources.ResourceString10());
                }

                protected override void Dispose(bool disposing)
                {
                        // Clean up any components being used.
                        if (disposing)
                        {
                                if (components != null)
                                {
                                        components.Dispose();
                                }
                        }
                        base.Dispose(disposing);
                }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			// Initialize all the controls
                        this.checkBoxEnableProvider = new System.Windows.Forms.CheckBox();    // Enable Provider
                        this.checkBox_Modification = new System.Windows.Forms.CheckBox();                    // enable on Modification
                        this.checkBox_FailedModification = new System.Windows.Forms.CheckBox();       // enable on Failed Modifications
                        this.checkBox_Reads = new System.Windows.Forms.CheckBox();                           // enable on Reads
                        this.checkBox_FaildReads = new System.Windows.Forms.CheckBox();                    // enable on Failed Reads
                        this.buttonAdvanced = new System.Windows.Forms.Button();
                        this.m_MailNotificationOnChange_l = new System.Windows.Forms.Label();                    
                        this.m_AdvancedOptions_l = new System.Windows.Forms.Label();                          
						this.m_MailRecipients = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
						this.m_MailRecipients2 = new MailRecipientsUserControl(); // Used to get recipients for failed reads mails
			this.SuspendLayout();
			// 
			// checkBoxEnableProvider
			// 
			this.checkBoxEnableProvider.AutoSize = true;
			this.checkBoxEnableProvider.Checked = true;
			this.checkBoxEnableProvider.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableProvider.Location = new System.Drawing.Point(6, 3);
			this.checkBoxEnableProvider.Name = "checkBoxEnableProvider";
			this.checkBoxEnableProvider.Size = new System.Drawing.Size(201, 17);
			this.checkBoxEnableProvider.TabIndex = 0;
			this.checkBoxEnableProvider.Text = "Enable File Change Reporter Provider";
			this.checkBoxEnableProvider.UseVisualStyleBackColor = true;
			this.checkBoxEnableProvider.CheckedChanged += new System.EventHandler(delegate(Object o, EventArgs a)
			{
				UpdateEnabled();
				m_config.Configuration.EnableProvider = checkBoxEnableProvider.Checked;
				m_SaveConfig();
			});
			// 
			// checkBox_Modification
			// 
			this.checkBox_Modification.AutoSize = true;
			this.checkBox_Modification.Checked = true;
			this.checkBox_Modification.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox_Modification.Location = new System.Drawing.Point(18, 273);
			this.checkBox_Modification.Name = "checkBox_Modification";
			this.checkBox_Modification.Size = new System.Drawing.Size(144, 17);
			this.checkBox_Modification.TabIndex = 4;
			this.checkBox_Modification.Text = "Enable on Modified Files";
			this.checkBox_Modification.UseVisualStyleBackColor = true;
			this.checkBox_Modification.CheckedChanged += new System.EventHandler(this.checkBox_Modification_CheckedChanged);
			// 
			// checkBox_FailedModification
			// 
			this.checkBox_FailedModification.AutoSize = true;
			this.checkBox_FailedModification.Location = new System.Drawing.Point(18, 296);
			this.checkBox_FailedModification.Name = "checkBox_FailedModification";
			this.checkBox_FailedModification.Size = new System.Drawing.Size(156, 17);
			this.checkBox_FailedModification.TabIndex = 5;
			this.checkBox_FailedModification.Text = "Notify on Failed Modification";
			this.checkBox_FailedModification.UseVisualStyleBackColor = true;
			this.checkBox_FailedModification.CheckedChanged += new System.EventHandler(delegate(Object o, EventArgs a)
			{
				if (m_IsFull)
				{
					m_config.Configuration.FailedModification = checkBox_FailedModification.CheckState;
				}
				else
				{
					Show_Warning();
				}
				m_SaveConfig();
			});
			// 
			// checkBox_Reads
			// 
			this.checkBox_Reads.AutoSize = true;
			this.checkBox_Reads.Location = new System.Drawing.Point(212, 273);
			this.checkBox_Reads.Name = "checkBox_Reads";
			this.checkBox_Reads.Size = new System.Drawing.Size(109, 17);
			this.checkBox_Reads.TabIndex = 6;
			this.checkBox_Reads.Text = "Enable on Reads";
			this.checkBox_Reads.UseVisualStyleBackColor = true;
			this.checkBox_Reads.CheckedChanged += new System.EventHandler(this.checkBox_Reads_CheckedChanged);
			// 
			// checkBox_FaildReads
			// 
			this.checkBox_FaildReads.AutoSize = true;
			this.checkBox_FaildReads.Location = new System.Drawing.Point(212, 296);
			this.checkBox_FaildReads.Name = "checkBox_FaildReads";
			this.checkBox_FaildReads.Size = new System.Drawing.Size(121, 17);
			this.checkBox_FaildReads.TabIndex = 7;
			this.checkBox_FaildReads.Text = "Notify on Failed Read";
			this.checkBox_FaildReads.UseVisualStyleBackColor = true;
			this.checkBox_FaildReads.CheckedChanged += new System.EventHandler(delegate(Object o, EventArgs a)
			{
				if (m_IsFull)
				{
					m_config.Configuration.FailedReads = checkBox_FaildReads.CheckState;
				}
				else
				{
					Show_Warning();
				}
				m_SaveConfig();
			});
			// 
			// buttonAdvanced
			// 
			this.buttonAdvanced.Location = new System.Drawing.Point(212, 316);
			this.buttonAdvanced.Name = "buttonAdvanced";
			this.buttonAdvanced.Size = new System.Drawing.Size(75, 23);
			this.buttonAdvanced.TabIndex = 9;
			this.buttonAdvanced.Text = "Advanced";
			this.buttonAdvanced.UseVisualStyleBackColor = true;
			this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
			// 
			// m_MailNotificationOnChange_l
			// 
			this.m_MailNotificationOnChange_l.AutoSize = true;
			this.m_MailNotificationOnChange_l.Location = new System.Drawing.Point(15, 255);
			this.m_MailNotificationOnChange_l.Name = "m_MailNotificationOnChange_l";
			this.m_MailNotificationOnChange_l.Size = new System.Drawing.Size(326, 13);
			this.m_MailNotificationOnChange_l.TabIndex = 3;
			this.m_MailNotificationOnChange_l.Text = "Send email notifications to the recipients defined below when any changes occur:";
			// 
			// m_AdvancedOptions_l
			// 
			this.m_AdvancedOptions_l.AutoSize = true;
			this.m_AdvancedOptions_l.Location = new System.Drawing.Point(15, 321);
			this.m_AdvancedOptions_l.Name = "m_AdvancedOptions_l";
			this.m_AdvancedOptions_l.Size = new System.Drawing.Size(135, 13);
			this.m_AdvancedOptions_l.TabIndex = 8;
			this.m_AdvancedOptions_l.Text = "Configure advanced options:";
		
        // 
			// m_MailRecipients
			// 
			this.m_MailRecipients.BackColor = System.Drawing.SystemColors.Control;
			this.m_MailRecipients.Location = new System.Drawing.Point(11, 16);
			this.m_MailRecipients.Name = "m_MailRecipients";
			this.m_MailRecipients.Size = new System.Drawing.Size(489, 122);
			this.m_MailRecipients.TabIndex = 1;
			this.m_MailRecipients.Load += new System.EventHandler(this.m_MailRecipients_Load);
			// 
			// m_MailRecipients2
			// 
			this.m_MailRecipients2.BackColor = System.Drawing.SystemColors.Control;
			this.m_MailRecipients2.Location = new System.Drawing.Point(11, 132);
			this.m_MailRecipients2.Name = "m_MailRecipients2";
			this.m_MailRecipients2.Size = new System.Drawing.Size(489, 122);
			this.m_MailRecipients2.TabIndex = 2;
			this.m_MailRecipients2.Load += new System.EventHandler(this.m_MailRecipients2_Load);
			// 
			// ProviderWizardPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.m_AdvancedOptions_l);
			this.Controls.Add(this.m_MailNotificationOnChange_l);
			this.Controls.Add(this.buttonAdvanced);
			this.Controls.Add(this.checkBox_FaildReads);
			this.Controls.Add(this.checkBox_Reads);
			this.Controls.Add(this.checkBox_FailedModification);
			this.Controls.Add(this.checkBox_Modification);
			this.Controls.Add(this.checkBoxEnableProvider);
			this.Controls.Add(this.m_MailRecipients);
			this.Controls.Add(this.m_MailRecipients2);
			this.Name = "ProviderWizardPage";
			this.Size = new System.Drawing.Size(500, 347);
            this.Load += delegate(Object o, EventArgs a)
            {
                m_LoadConfig();
            };
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		 #endregion

                  

         #region Config Functions
 

            /// <summary>
            /// Loads the config from the client proxy
            /// </summary>
            private void m_LoadConfig()
            {
                m_config.Load(m_ClientProxy.ProviderConfiguration);
                m_SelectiveAuditConfig.Load(m_ClientProxy.ProviderConfiguration);
                InitializeMailRecipientsUserControl();
                m_AdvancedDialog.Agent = m_config.Configuration.UseAgent;
                m_AdvancedDialog.ShadowCopy = m_config.Configuration.UseShadowCopy;
                m_AdvancedDialog.ProcMode = m_config.Configuration.ProcMode;
                m_AdvancedDialog.ReportDisposition = m_config.Configuration.ReportDisposition;
                checkBoxEnableProvider.Checked = m_config.Configuration.EnableProvider;
                checkBox_Modification.CheckState = m_config.Configuration.Modification;
                checkBox_FailedModification.CheckState = m_config.Configuration.FailedModification;
                checkBox_Reads.CheckState = m_config.Configuration.Reads;
                checkBox_FaildReads.CheckState = m_config.Configuration.FailedReads;
            }

            /// <summary>
            /// Saves the config to the client proxy
            /// </summary>
            private void m_SaveConfig()
            {
                    try
                    {
                        m_ClientProxy.ProviderConfiguration = m_config.Save();
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        MessageBox.Show(this, e.Message, AppResources.ResourceString09(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
            }

            #endregion

            #region MAIL RECIPIENTS CONTROL HANDLERS
            /// <summary>
            /// Initializes the MainRecipientsUserControl are needed to initialize the text/values in the control.
            /// 
            /// </summary>
            private void InitializeMailRecipientsUserControl()
            {
                InitializeSMTPUserControls();
                
            }

            /// <summary>
            /// Initializes the controls based off of the config data.
            /// Only called on load
            /// </summary>
            private void InitializeSMTPUserControls()
            {
                
                m_MailRecipients.InitializeMailRecipientsProvider(m_config.Configuration, StringResources.ResourceString09());
                m_MailRecipients.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
                // Populate the address on the failed reads item
                m_PopulateFailedReadsMailAddress();

                m_MailRecipients2.InitializeMailRecipientsProvider(m_SelectiveAuditConfig.Configuration, StringResources.ResourceString10());
                m_MailRecipients2.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler2);
            }

            /// <summary>
            /// Copies the failed reads mail addresses of the main configuration
            /// into the mail addresses of the failed reads configuration.
            /// </summary>
            private void m_PopulateFailedReadsMailAddress()
            {
                m_SelectiveAuditConfig.Configuration.MailAddresses = m_config.Configuration.MailReadsAddresses;
            }

            /// <summary>
            /// Handles the custom event fired when the mail recipients user control reports
            /// a change in its status
            /// </summary>
            public void MailRecipientsChangedHandler()
            {
                //merge config
                m_SaveConfig();
            }

            /// <summary>
            /// Handles the custom event fired when the failed reads mail recipients user control
            /// reports a change in its status
            /// </summary>
            public void MailRecipientsChangedHandler2()
            {
                // Merge the config FROM the failed reads recipient list into the main
                // configuration.
                m_config.Configuration.MailReadsAddresses = m_SelectiveAuditConfig.Configuration.MailAddresses;
                MailRecipientsChangedHandler();
            }

           

            #endregion


            #region HANDLERS
        private void checkBox_Modification_CheckedChanged(Object sender, EventArgs e)
        {
            m_config.Configuration.Modification = checkBox_Modification.CheckState;
            m_SaveConfig();
        }

        private void checkBox_Reads_CheckedChanged(Object sender, EventArgs e)
        {
            m_config.Configuration.Reads = checkBox_Reads.CheckState;
            m_SaveConfig();
        }



        #endregion
       
            #region UI FUNCTIONS
            /// <summary>
             /// "disables" all of the items that are located on this provider page save for the check box.
             /// Using this to indicate to the user when something is not configurable.
             /// This function is specifically setup to enable/disable all of the items contained on
             /// this section of the wizard.
             /// </summary>
             private void UpdateEnabled()
             {
                 m_MailRecipients.Enabled = checkBoxEnableProvider.Checked;
                 m_MailRecipients2.Enabled = checkBoxEnableProvider.Checked;
                 checkBox_Modification.Enabled = checkBoxEnableProvider.Checked;
                 checkBox_FailedModification.Enabled = checkBoxEnableProvider.Checked;
                 checkBox_Reads.Enabled = checkBoxEnableProvider.Checked;
                 checkBox_FaildReads.Enabled = checkBoxEnableProvider.Checked;
                 buttonAdvanced.Enabled = checkBoxEnableProvider.Checked;
             }

             /// <summary>
             /// Pops up the restricted warning box if the console is not full version
             /// </summary>
             private void Show_Warning()
             {
                 if (m_shown_warning_once == false)
                 {
                     System.Windows.Forms.MessageBox.Show(this, AppResources.ResourceString22(), AppResources.ResourceString10(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                     m_shown_warning_once = true;
                     m_AdvancedDialog.ShadowCopy = false;
                     m_AdvancedDialog.ProcMode = CTaskInfo.ProcessingMode.AsSystem;
                     m_AdvancedDialog.FreeVersion_DisableControls();
                     buttonAdvanced.Enabled = false;
                     checkBox_FailedModification.Checked = false;
                     checkBox_FaildReads.Checked = false;
                     checkBox_FailedModification.Enabled = false;
                     checkBox_FaildReads.Enabled = false;
                 }
             }

            /// <summary>
             /// Opens up the advanced dialog box when the advanced button is clicked
             /// </summary>
             private void buttonAdvanced_Click(object sender, EventArgs e)
             {
                 
                 if (m_AdvancedDialog.ShowDialog() == DialogResult.OK)
                 {
                     if (m_IsFull)
                     {
                         m_config.Configuration.UseAgent = m_AdvancedDialog.Agent;
                         m_config.Configuration.UseShadowCopy = m_AdvancedDialog.ShadowCopy;
                         m_config.Configuration.ProcMode = m_AdvancedDialog.ProcMode;
                         m_config.Configuration.ReportDisposition = m_AdvancedDialog.ReportDisposition;
                     }
                     else
                     {
                         Show_Warning();
                     }
                    
                     m_SaveConfig();
                 }
             }

             void m_MailRecipients_Load(object sender, EventArgs e)
             {
 
             }

             void m_MailRecipients2_Load(object sender, EventArgs e)
             {

             }
           #endregion

            #region MEMBERS

             private System.Windows.Forms.CheckBox checkBoxEnableProvider;
             private System.Windows.Forms.CheckBox checkBox_FailedModification;
             private System.Windows.Forms.CheckBox checkBox_Modification;
             private System.Windows.Forms.CheckBox checkBox_FaildReads;
             private System.Windows.Forms.CheckBox checkBox_Reads;

             private System.Windows.Forms.Button buttonAdvanced;              // Advanced Settings

             private System.Windows.Forms.Label m_MailNotificationOnChange_l; 
             private System.Windows.Forms.Label m_AdvancedOptions_l;

             private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl m_MailRecipients; // The mail recipients
             private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl m_MailRecipients2; // The mail recipients

             private IContainer components;


             bool m_IsFull;              // The status of the console
             bool m_shown_warning_once;  // So the shw_warning() only gets shown once.
             

        #endregion
    }
}
