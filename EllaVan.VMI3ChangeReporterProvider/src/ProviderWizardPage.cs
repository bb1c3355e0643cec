/*
 * Wizard page that collects mail recipients and the account used to connect to the managed
 * instance, and writes both into the provider configuration held by the client proxy. When the
 * page loads, it reads the stored configuration, binds the recipients control to it and fills in
 * the current Windows user. Every recipients change saves the configuration at once. OnNext checks
 * the credentials, copies them and the managed object name from the wizard's shared data into the
 * configuration, and saves it again; returning false keeps the wizard on this page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using EllaVanLib;
using EllaVan.ChangeReporterSnapIn;
using EllaVan.VMI3ChangeReporterProvider.Resources;

namespace EllaVan.VMI3ChangeReporterProvider
{
    public partial class ProviderWizardPage : WizardPage
    {
        IChangeReporterProviderClientProxy _clientProxy;
        /// <summary>
        /// Working copy of the configuration, filled by LoadConfig and written back to the proxy by
        /// SaveConfig.
        /// </summary>
        private VMICRConfigurator _VMICRConfigurator = new VMICRConfigurator();
        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
            : base(wizard)
        {
            _clientProxy = clientProxy;
            // Strips the word "Changes" from the display name and trims it, so "Sample Changes"
            // gives "Sample"; the proxy must be a ProviderReference.
            Headline =
                string.Format(ProviderResource.ChooseMailRecipientsWizardPageHeadline,
                              ((ProviderReference) _clientProxy).ProviderDisplayName.ToString().Replace("Changes",
                                                                                                        "").Trim());
            InitializeComponent();
        }

        private void LoadConfig()
        {
            // Must run before InitializeData, because the recipients control binds to this
            // configuration object.
            _VMICRConfigurator.Load(_clientProxy.ProviderConfiguration);
            InitializeData();
        }

        private void SaveConfig()
        {
            try
            {
                // Only COMException is caught and shown as a warning, and in that case the proxy
                // keeps its previous configuration; other exceptions propagate.
                _clientProxy.ProviderConfiguration = _VMICRConfigurator.Save();
            }
            catch (COMException ex)
            {
                MessageBox.Show(this, ex.Message, ProviderResource.MessageBoxCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void InitializeData()
        {
            InitializeMailRecipientsProvider();

            InitializeAccountControls();
        }

        void InitializeAccountControls()
        {
            tbUName.Text = Environment.UserDomainName + '\\' + Environment.UserName;
        }

        public override bool OnNext()
        {
            // Text made only of spaces counts as empty here, but the password match below compares
            // the untrimmed text.
            if (string.IsNullOrEmpty(tbUPass.Text.Trim()) || string.IsNullOrEmpty(tbConfPass.Text.Trim()) || string.IsNullOrEmpty(tbUName.Text.Trim()))
            {
                MessageBox.Show(Properties.Resources.STR_EMPTY_ACCOUNT_INFO, VMI3ChangeReporterProvider.Properties.Untranslatable.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (tbUPass.Text != tbConfPass.Text)
            {
                MessageBox.Show(Properties.Resources.PasswordsNotEq, VMI3ChangeReporterProvider.Properties.Untranslatable.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            _VMICRConfigurator.Configuration.VM_UserName = tbUName.Text;
            // The password is stored only after being passed through AD_Utils.EncodeString.
            _VMICRConfigurator.Configuration.VM_UserPass = AD_Utils.EncodeString(tbUPass.Text);


            // Reads the WizardSharedData property by reflection, so the parent form must expose a
            // public property with that name.
            PropertyInfo property = this.ParentForm.GetType().GetProperty("WizardSharedData");
            WizardSharedData sharedData = (WizardSharedData)property.GetValue(this.ParentForm, null);
            _VMICRConfigurator.Configuration.VM_URL = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(sharedData.ManagedObject.Name);

            SaveConfig();
            return true;
        }

        private void InitializeMailRecipientsProvider()
        {
            mailRecipientsUserControl1.InitializeMailRecipientsProvider(_VMICRConfigurator.Configuration);
            mailRecipientsUserControl1.MailRecipientsChangedEvent += MailRecipientsChangedHandler;
        }

        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

        private void ProviderWizardPage_Load(object sender, EventArgs e)
        {
            LoadConfig();
        }
    }
}
