/*
 * Wizard page that edits the mail recipients of one change reporter provider. When the page loads,
 * it reads the provider's configuration through the client proxy into an ADCRConfigurator. It then
 * hands the configurator's Configuration to the recipients control as a MailRecipientsProvider and
 * subscribes to that control's change event. Each recipients change writes the whole configuration
 * back through the proxy at once, not when the wizard finishes. Moving to the next page runs an
 * audit check under a wait cursor, guarded by the AllreadyWasCheckedAudit flag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EllaVanLib.WizardFramework;

namespace EllaVan.ADChangeReporterProvider
{
    using EllaVan.ChangeReporterProviderInterfaces;
    using EllaVan.ChangeReporterConfigurator;

    public class ProviderWizardPage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        IChangeReporterProviderClientProxy m_ClientProxy;
        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl mailRecipientsUserControl1;

        /// <summary>
        /// Filled in LoadConfiguration and serialized again on every save. The recipients control
        /// is given its Configuration object.
        /// </summary>
        ADCRConfigurator m_Configurator = new ADCRConfigurator();

            

        /// <summary>
        /// The proxy must also be a ProviderReference for the headline and an
        /// IChangeReporterProviderClientProxy2 for CheckAudit, or those casts throw.
        /// </summary>
        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy) : base (wizard)
        {
            m_ClientProxy = clientProxy;
            // Case-sensitive removal of the "Ellavan " prefix, so "Ellavan Foo" gives
            // "Configuration of Foo provider".
            this.Headline = string.Format("Configuration of {0} provider", ((ProviderReference)m_ClientProxy).ProviderDisplayName.ToString().Replace("Ellavan ","").Trim()); ;
            this.InitializeComponent();

            
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mailRecipientsUserControl1 = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.SuspendLayout();
            // 
            // mailRecipientsUserControl1
            // 
            this.mailRecipientsUserControl1.BackColor = System.Drawing.SystemColors.Control;
            this.mailRecipientsUserControl1.Location = new System.Drawing.Point(2, 3);
            this.mailRecipientsUserControl1.Name = "mailRecipientsUserControl1";
            this.mailRecipientsUserControl1.Size = new System.Drawing.Size(495, 347);
            this.mailRecipientsUserControl1.TabIndex = 8;
            // 
            // ProviderWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.mailRecipientsUserControl1);
            this.Name = "ProviderWizardPage";
            this.Size = new System.Drawing.Size(500, 350);
            this.Load += new System.EventHandler(this.ProviderWizardPage_Load);
            this.ResumeLayout(false);

        }
        #endregion


        void LoadConfiguration()
        {
            m_Configurator.Load(m_ClientProxy.ProviderConfiguration);
            InitializeMailRecipientsUserControl();
        }



        
        public override bool OnNext()
        {
            Cursor c = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            CheckAudit();
            Cursor.Current = c;

            // Always lets the wizard advance, whatever the audit check found.
            return true;
        }

        private void CheckAudit()
        {
            IChangeReporterProviderClientProxy2 clientProxy2 = (IChangeReporterProviderClientProxy2) m_ClientProxy;
            string DisplayName = clientProxy2.ManagedObject.DisplayName;
            // The check runs only while the flag is false.
            if (!ADCRLib.ADCR_Methods.AllreadyWasCheckedAudit)
            {
                ADCRLib.AD_Audit_Functions.CheckAudit(DisplayName);
            }
            // Setting the flag even when the check was skipped makes every later call skip
            // CheckAudit.
            ADCRLib.ADCR_Methods.AllreadyWasCheckedAudit = true;
        }

        void SaveConfiguration()
        {
            try
            {
                m_ClientProxy.ProviderConfiguration = m_Configurator.Save();
            }
            catch (COMException ex) 
            {
                // A COM failure while writing is only reported in a message box. The configurator
                // keeps its edited state, and the stored configuration is left as before.
                MessageBox.Show(this, ex.Message, "Ellavan ADCR", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }            
        }

        void InitializeMailRecipientsUserControl()
        {
            mailRecipientsUserControl1.InitializeMailRecipientsProvider((MailRecipientsProvider)m_Configurator.Configuration);
            // This subscription is what turns each recipients edit into an immediate
            // SaveConfiguration call.
            mailRecipientsUserControl1.MailRecipientsChangedEvent += new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
        }

        public void MailRecipientsChangedHandler()
        {
           
            SaveConfiguration();
        }



        #region Event handlers

        /// <summary>
        /// Configuration is read on Load rather than in the constructor, so the proxy is first
        /// queried when the page is loaded.
        /// </summary>
        private void ProviderWizardPage_Load(object sender, System.EventArgs e)
        {
            LoadConfiguration();
        }

        #endregion

    }
}
