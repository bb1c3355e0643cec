/*
 * Wizard page that edits only the mail recipients of the Group Policy provider. The Load event
 * reads the proxy's configuration and binds the recipient editor to it. Every recipient change
 * writes the whole configuration back to the proxy. On Next it runs the audit check once, using a
 * shared flag, and then checks whether the provider is enabled.
 */
using System;
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;

using EllaVan.SnapInLib;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using ADCRLib;

namespace EllaVan.GPChangeReporterProvider
	{
	public class ProviderWizardPage : WizardPage
		{
		#region Private variables
        private IContainer components;
        private MailRecipientsUserControl _MailRecipientsUserControl;
        private GPCRConfigurator _ProviderConfigurator = new GPCRConfigurator();
        private IChangeReporterProviderClientProxy clientProxy;
        #endregion

        #region Constructors
        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
            : base(wizard)
		{
            // Stored before the headline is built, because the headline reads the proxy's display
            // name.
            this.clientProxy = clientProxy;
            
            //remove ellavan word from headline
            this.Headline = 
                string.Format(ADCRLib.My.Resources.GPCRWizardHeadline, 
                ((EllaVan.ChangeReporterConfigurator.ProviderReference)this.clientProxy).ProviderDisplayName.ToString().Replace(ADCRLib.My.Resources.GPCRHeadline, string.Empty).Trim());
            InitializeComponent();

            
            // Always enabled here, unlike the main page, which ties it to the enable box.
            _MailRecipientsUserControl.Enabled = true;

		}
        #endregion

        #region Protected methods
        protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._MailRecipientsUserControl = new MailRecipientsUserControl();
            this.SuspendLayout();
            
            this._MailRecipientsUserControl.BackColor = System.Drawing.SystemColors.Control;
            this._MailRecipientsUserControl.Location = new System.Drawing.Point(2, 3);
            this._MailRecipientsUserControl.Name = "_MailRecipientsUserControl";
            this._MailRecipientsUserControl.Size = new System.Drawing.Size(495,347);
            this._MailRecipientsUserControl.TabIndex = 9;


            // this

            this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.Controls.Add(this._MailRecipientsUserControl);
            this.Name = "this";
            this.Size = new System.Drawing.Size(500, 350);
            this.Load += new EventHandler(ProviderWizardPage_Load);
            this.ResumeLayout(false);

        }
        #endregion
        #region private methods
        void ProviderWizardPage_Load(object sender, EventArgs e)
        {
            LoadConfig();
        }

        /// <summary>
        /// Loads the configuration before binding the editor, so it starts from the proxy's current
        /// values.
        /// </summary>
        private void LoadConfig()
        {
            _ProviderConfigurator.Load(clientProxy.ProviderConfiguration);
            LoadUI();
        }
        private void AuditingCheck()
        {
            // The proxy must also implement IChangeReporterProviderClientProxy2 and carry a
            // ManagedObject; otherwise these casts throw.
            IChangeReporterProviderClientProxy2 clientProxy2 = (IChangeReporterProviderClientProxy2)clientProxy;
            string nameOfManagedObject =((EllaVan.ChangeReporterConfigurator.ManagedObject)clientProxy2.ManagedObject).DisplayName; 
            ADCRLib.AD_Audit_Functions.CheckAudit(nameOfManagedObject);
        }
        /// <summary>
        /// The wait cursor covers the audit and policy checks. Next is never blocked, since this
        /// always returns true.
        /// </summary>
        public override bool OnNext()
            {
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            // The flag lives in ADCR_Methods, so once any caller sets it, later Next clicks skip
            // the audit check.
            if (!ADCR_Methods.AllreadyWasCheckedAudit)
                {
                AuditingCheck();
                ADCR_Methods.AllreadyWasCheckedAudit = true;
                }

            ADCRLib.GPSnap_Shared.CheckGPOEnabled(_ProviderConfigurator.Configuration.EnableProvider);
             
             Cursor.Current = previousCursor;
            return true;
            }


        private void SaveConfig()
            {
            try
                {
                // Stores the configuration on the proxy only; unlike the main page, no Update call
                // follows. A COMException is shown as a warning.
                clientProxy.ProviderConfiguration = _ProviderConfigurator.Save();


                }
            catch (System.Runtime.InteropServices.COMException ex)
                {
                MessageBox.Show(this, ex.Message, ADCRLib.My.Resources.MainCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

        private void LoadUI()
        {
            LoadMailRecipientsUI();
        }

        private void LoadMailRecipientsUI()
        {
            _MailRecipientsUserControl.InitializeMailRecipientsProvider(_ProviderConfigurator.Configuration);
            _MailRecipientsUserControl.MailRecipientsChangedEvent +=
                MailRecipientsChangedHandler;
        }
        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

 
        #endregion
    }
}
