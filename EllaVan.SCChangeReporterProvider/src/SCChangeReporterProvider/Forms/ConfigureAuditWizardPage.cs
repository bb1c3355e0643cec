/*
 * Presents a single audit checkbox inside a wizard and keeps the provider configuration in step
 * with it. Each activation reloads the configuration from the client proxy into the page's own
 * SCConfigurator and lets the user control set its checkbox from it. Ticking the box writes
 * ConfigureAuditOnServers into that in-memory copy. Moving to the next or previous page serializes
 * the copy back onto the proxy, so nothing reaches the proxy until the user navigates.
 */
using EllaVanLib.WizardFramework;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.SCChangeReporterProvider.Forms
{
    public class ConfigureAuditWizardPage : WizardPage
    {
        private SCConfigurator m_SCConfigurator = new SCConfigurator();
        private IChangeReporterProviderClientProxy m_ClientProxy;
        private System.ComponentModel.IContainer components;
        private ConfigureAuditUserControl m_ConfigureAuditUserControl;

        public ConfigureAuditWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider) : base(wizard) 
        {
            m_ClientProxy = clientProxy;
            InitializeComponent();

            this.Headline = ProviderStrings.GetText04();
        }

        public override void OnActivated()
        {
            // Reloading first means the checkbox reflects whatever earlier pages last saved to the
            // proxy.
            Reset();
            Wizard.FocusButton(NavButtonType.Next);
            base.OnActivated();
        }

        private void Reset()
        {
            m_SCConfigurator.Load(m_ClientProxy.ProviderConfiguration);
            InitCheckBox();
        }

        private void InitCheckBox()
        {
            m_ConfigureAuditUserControl.CheckBoxStateChangedEvent += delegate(bool checkBoxState) 
            {
                // The flag can only be true when UseAgents is on: with UseAgents false, ticking
                // the box still stores false.
                m_SCConfigurator.Configuration.ConfigureAuditOnServers = (m_SCConfigurator.Configuration.UseAgents ? checkBoxState : false);
            };
            m_ConfigureAuditUserControl.InitializeCBoxAuditState(m_SCConfigurator.Configuration);
        }

        public override bool OnNext()
        {
            Apply();
            // Navigation proceeds even when Apply reported a COM error.
            return true;
        }

        public override bool OnPrevious()
        {
            Apply();
            return true;
        }

        private void Apply()
        {
            try
            {
                m_ClientProxy.ProviderConfiguration = m_SCConfigurator.Save();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, ProviderStrings.GetErrorCaption(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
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
            this.m_ConfigureAuditUserControl = new ConfigureAuditUserControl();
            this.SuspendLayout();
            // 
            // m_ConfigureAuditUserControl
            // 
            this.m_ConfigureAuditUserControl.Location = new System.Drawing.Point(21, 0);
            this.m_ConfigureAuditUserControl.Name = StringTable.LookupString(111606556);
            this.m_ConfigureAuditUserControl.Size = new System.Drawing.Size(478, 364);
            this.m_ConfigureAuditUserControl.TabIndex = 0;
            // 
            // ConfigureAuditWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoSize = true;
            this.Controls.Add(this.m_ConfigureAuditUserControl);
            this.Name = StringTable.LookupString(111606652);
            this.Size = new System.Drawing.Size(502, 367);
            this.ResumeLayout(false);
        }
    }
}
