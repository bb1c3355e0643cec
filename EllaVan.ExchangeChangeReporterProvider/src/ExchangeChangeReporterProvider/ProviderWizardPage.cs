/*
 * Lets the user pick mail recipients for a change reporter provider's configuration report. On
 * load, the proxy's provider configuration is read into an EXCRConfigurator, and the resulting
 * recipients provider is handed to the embedded user control. Whenever the control reports a
 * recipients change, the configurator is saved back into the proxy. Moving to the next page runs
 * an audit check on the managed object's display name while a static flag on ADCR_Methods is still
 * false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using EllaVanLib.WizardFramework;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;

using ADCRLib;

namespace EllaVan.ExchangeChangeReporterProvider
{
	public class ProviderWizardPage : WizardPage
	{
		private System.ComponentModel.IContainer components = null;

		private MailRecipientsUserControl changeReporterUserControl = null;

		private EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy ChangeReporterClientProxy = null;

		private EXCRConfigurator config = new EXCRConfigurator();

		public ProviderWizardPage(WizardSheet wizard,
			EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy)
			: base(wizard)
		{
			this.ChangeReporterClientProxy = clientProxy;
			// Every "Item " in the display name is removed and the result trimmed, so "Item
			// Exchange" becomes "Exchange".
			this.Headline = string.Format("Select mail recipients for '{0}' provider configuration report",
				this.ChangeReporterClientProxy.ProviderDisplayName.ToString().Replace("Item ", string.Empty).Trim ());
			InitializeComponent();
			this.changeReporterUserControl.Enabled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.changeReporterUserControl = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
			this.SuspendLayout();
			// 
			// changeReporterUserControl
			// 
			this.changeReporterUserControl.BackColor = System.Drawing.SystemColors.Control;
			this.changeReporterUserControl.Location = new System.Drawing.Point(2, 3);
			this.changeReporterUserControl.Name = "changeReporterUserControl";
			this.changeReporterUserControl.Size = new System.Drawing.Size(495, 347);
			this.changeReporterUserControl.TabIndex = 10;
			// 
			// ProviderWizardPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.changeReporterUserControl);
			this.Name = "ProviderWizardPage";
			this.Size = new System.Drawing.Size(500, 350);
			this.Load += new System.EventHandler(this.ProviderWizardPage_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void ProviderWizardPage_Load(object sender, EventArgs e)
		{
			// The configuration must be loaded before the control is initialized, because
			// InitChangeReporterUserControl casts config.Configuration.
			this.config.Load (ChangeReporterClientProxy.ProviderConfiguration);
			this.InitUserControlsFromConfig ();
		}

		private void UpdateConfigFromUserControls()
		{
			try
			{
				// Only a COMException is caught; on one, the error is shown and the proxy keeps
				// its previous configuration.
				this.ChangeReporterClientProxy.ProviderConfiguration = this.config.Save();
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				MessageBox.Show(this, ex.Message, "ERROR!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void InitUserControlsFromConfig()
		{
			this.InitChangeReporterUserControl();
		}

		private void InitChangeReporterUserControl()
		{
			this.changeReporterUserControl.InitializeMailRecipientsProvider((MailRecipientsProvider)this.config.Configuration);
			this.changeReporterUserControl.MailRecipientsChangedEvent += new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
		}

		public void MailRecipientsChangedHandler()
		{
			this.UpdateConfigFromUserControls();
		}

		public override bool OnNext()
		{
			// The proxy must also implement IChangeReporterProviderClientProxy2, or this cast
			// throws InvalidCastException.
			EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy2 r = (EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy2)this.ChangeReporterClientProxy;
			String DomainDN = r.ManagedObject.DisplayName;			
			if (!ADCR_Methods.AllreadyWasCheckedAudit)
			{
				AD_Audit_Functions.CheckAudit(DomainDN);
				// The flag is set only after CheckAudit returns, so an exception from it leaves
				// the check to run again next time. The page never blocks navigation.
				ADCR_Methods.AllreadyWasCheckedAudit = true;
			}
			return true;
		}
	}
}
