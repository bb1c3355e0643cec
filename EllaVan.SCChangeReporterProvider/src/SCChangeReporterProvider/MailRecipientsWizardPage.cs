/*
 * Edits the provider's mail recipient list inside a wizard. Reset copies the proxy's current
 * configuration into a private SCConfigurator and passes it to the recipients control. The
 * control's change event routes each add or remove through MailRecipientsChangedHandler to Apply,
 * which serializes the configurator back onto the proxy. The page does not override next or
 * previous, so saving depends only on that event.
 */
using System;
using EllaVanLib.WizardFramework;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;


namespace EllaVan.SCChangeReporterProvider
{
    /// <summary>
    /// Wizard page for mail recipients. It loads the configuration on Load and again each time the
    /// page is shown. It saves after each recipient change rather than on navigation.
    /// </summary>
    public class MailRecipientsWizardPage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private MailRecipientsUserControl m_MailRecipientsControl;
        private IChangeReporterProviderClientProxy m_ClientProxy;
        private SCConfigurator m_SCConfigurator = new SCConfigurator();

        public MailRecipientsWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider) : base(wizard)
        {
            m_ClientProxy = clientProxy;
            InitializeComponent();

            this.Headline = ProviderStrings.GetText02();

        }

        private void InitializeControls()
        {
            InitializeMailRecipientsControl();
        }

        private void InitializeMailRecipientsControl()
        {
            m_MailRecipientsControl.InitializeMailRecipientsProvider(m_SCConfigurator.Configuration,
                ConfigurationResources.GetText28());
            // Reset runs on Load and on every showing, so the handler is removed before being
            // added; without the removal one recipient change would be saved once per earlier
            // showing.
            m_MailRecipientsControl.MailRecipientsChangedEvent -= new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
            m_MailRecipientsControl.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);

        }

        private void MailRecipientsWizardPage_Load(object sender, EventArgs e)
        {
            // Load fires when the control is first created; later changes made to the proxy
            // configuration by other pages are picked up when the page is shown again.
            Reset();
        }

        private void MailRecipientsWizardPage_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the page is hidden; reloading only on show picks up
            // what other pages wrote to the proxy meanwhile.
            if (this.Visible)
            {
                Reset();
            }
        }

        private void Reset()
        {
            m_SCConfigurator.Load(m_ClientProxy.ProviderConfiguration);
            InitializeControls();
        }

        private void Apply()
        {
            try
            {
                m_ClientProxy.ProviderConfiguration = m_SCConfigurator.Save();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // On a COM error the proxy keeps its previous configuration while the configurator
                // here keeps the edit, until the next Reset reloads from the proxy.
                System.Windows.Forms.MessageBox.Show(this, ex.Message, ProviderStrings.GetErrorCaption(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        // This will be called when Users Add or Remove Recipient from MailRecipents control
        public void MailRecipientsChangedHandler()
        {
            Apply();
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
            this.m_MailRecipientsControl = new MailRecipientsUserControl();
            this.SuspendLayout();
            // 
            // m_MailRecipientsControl
            // 
            this.m_MailRecipientsControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_MailRecipientsControl.BackColor = System.Drawing.SystemColors.Control;
            this.m_MailRecipientsControl.Location = new System.Drawing.Point(2, 0);
            this.m_MailRecipientsControl.Name = StringTable.LookupString(111607005);
            this.m_MailRecipientsControl.Size = new System.Drawing.Size(497, 347);
            this.m_MailRecipientsControl.TabIndex = 10;
            // 
            // MailRecipientsWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.m_MailRecipientsControl);
            this.Name = StringTable.LookupString(111606589);
            this.Size = new System.Drawing.Size(500, 350);
            this.Load += new System.EventHandler(this.MailRecipientsWizardPage_Load);
            this.VisibleChanged += new System.EventHandler(this.MailRecipientsWizardPage_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
