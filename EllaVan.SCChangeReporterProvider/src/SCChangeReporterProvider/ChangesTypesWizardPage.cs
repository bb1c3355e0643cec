/*
 * Wizard page for choosing which change types to report on, backed by an SCConfigurator that is
 * read from and written back to the client proxy's ProviderConfiguration. State is reloaded
 * whenever the page loads or is activated, and the checkbox state decides whether Next is enabled.
 * Leaving the page in either direction copies the checkboxes into the configurator and saves it to
 * the proxy.
 */
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using SCMLib.Forms;

namespace EllaVan.SCChangeReporterProvider
{
    public class ChangesTypesWizardPage : WizardPage
    {
        private IChangeReporterProviderClientProxy m_clientProxy;
        private SCConfigurator m_configurator = new SCConfigurator();
        public ChangesTypesWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider)
            : base(wizard)
        {
            m_clientProxy = clientProxy;
            InitializeComponent();
            Headline = ProviderStrings.GetText01();
        }



        private void LoadPageState()
        {
            m_configurator.Load(m_clientProxy.ProviderConfiguration);
            InitializeForm();
        }

        private void InitializeForm()
        {
            _serverConfigSettingsUserControl.InitializeServerConfigSettingsUserControl(false);
            // Unsubscribing first keeps a single handler attached even though InitializeForm runs
            // on every load and activation.
            _serverConfigSettingsUserControl.CheckBoxStateChangedEvent -= new ServerConfigSettingsUserControl.CheckBoxStateChanged(ChangesTypesHandler);
            _serverConfigSettingsUserControl.CheckBoxStateChangedEvent += new ServerConfigSettingsUserControl.CheckBoxStateChanged(ChangesTypesHandler);
            _serverConfigSettingsUserControl.InitializeCheckBoxState(m_configurator.Configuration.Configuration);
        }



        public void ChangesTypesHandler()
        {
            // Next is enabled only while isAnyMIChecked reports true.
            Wizard.EnableButton(NavButtonType.Next, _serverConfigSettingsUserControl.isAnyMIChecked());
        }

        private void SavePageState()
        {
            try
            {
                // A COMException from Save is shown as a warning and swallowed, so the calling
                // OnNext or OnPrevious still returns true.
                m_clientProxy.ProviderConfiguration = m_configurator.Save();
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                MessageBox.Show(this, comEx.Message, ProviderStrings.GetErrorCaption(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public override bool OnNext()
        {
            // Nothing is saved when no item is checked.
            if (!_serverConfigSettingsUserControl.isAnyMIChecked())
                return false;

            _serverConfigSettingsUserControl.SaveCheckBoxState(m_configurator.Configuration.Configuration);
            SavePageState();
            return true;
        }
        public override bool OnPrevious()
        {
            // Unlike OnNext, going back saves even when nothing is checked.
            _serverConfigSettingsUserControl.SaveCheckBoxState(m_configurator.Configuration.Configuration);
            SavePageState();
            return true;
        }
        public override void OnActivated()
        {
            // Reloads from the proxy before the base activation, then refreshes the Next button
            // for the loaded state.
            LoadPageState();
            base.OnActivated();
            ChangesTypesHandler();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, the link click opens the target from ProviderStrings.GetText25 rather
        /// than the label text and ignores any failure; the Load event calls LoadPageState, as
        /// OnActivated also does.
        /// </summary>
        private void InitializeComponent()
        {
            this._serverConfigSettingsUserControl = new SCMLib.Forms.ServerConfigSettingsUserControl();
            this._linkLabel = new System.Windows.Forms.Label();
            this._AccessURLUserControl = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // _serverConfigSettingsUserControl
            // 
            this._serverConfigSettingsUserControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._serverConfigSettingsUserControl.Location = new System.Drawing.Point(39, 0);
            this._serverConfigSettingsUserControl.Name = "_serverConfigSettingsUserControl";
            this._serverConfigSettingsUserControl.Size = new System.Drawing.Size(444, 309);
            this._serverConfigSettingsUserControl.TabIndex = 1;
            // 
            // _linkLabel
            // 
            this._linkLabel.AutoSize = true;
            this._linkLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._linkLabel.Location = new System.Drawing.Point(36, 316);
            this._linkLabel.Name = "_linkLabel";
            this._linkLabel.Size = new System.Drawing.Size(305, 15);
            this._linkLabel.TabIndex = 3;
            this._linkLabel.Text = "For additional events investigation use Ellavan Auditor.";
            // 
            // _AccessURLUserControl
            // 
            this._AccessURLUserControl.AutoSize = true;
            this._AccessURLUserControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._AccessURLUserControl.LinkArea = new System.Windows.Forms.LinkArea(0, 33);
            this._AccessURLUserControl.Location = new System.Drawing.Point(37, 329);
            this._AccessURLUserControl.Name = "_AccessURLUserControl";
            this._AccessURLUserControl.Size = new System.Drawing.Size(198, 21);
            this._AccessURLUserControl.TabIndex = 4;
            this._AccessURLUserControl.TabStop = true;
            this._AccessURLUserControl.Text = "http://www.ellavan.com/community.html";
            this._AccessURLUserControl.UseCompatibleTextRendering = true;
            this._AccessURLUserControl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler((sender, args) =>
            {
                _AccessURLUserControl.LinkVisited = true;
                try
                {
                    System.Diagnostics.Process.Start(ProviderStrings.GetText25());
                }
                catch { }
            });
            // 
            // ChangesTypesWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this._linkLabel);
            this.Controls.Add(this._AccessURLUserControl);
            this.Controls.Add(this._serverConfigSettingsUserControl);
            this.Name = "ChangesTypesWizardPage";
            this.Size = new System.Drawing.Size(484, 357);
            this.Load += delegate(object sender, System.EventArgs e) { LoadPageState(); };
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.ComponentModel.IContainer components;
        private SCMLib.Forms.ServerConfigSettingsUserControl _serverConfigSettingsUserControl;
        private System.Windows.Forms.Label _linkLabel;
        private System.Windows.Forms.LinkLabel _AccessURLUserControl;
    }
}
