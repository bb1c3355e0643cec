/*
 * Hosts the Group Policy reporter settings page inside an MMC form view. Initialize must run
 * first: it stores the form view, and every later call reaches the provider's client proxy through
 * that view. When the page is shown, LoadConfig checks the product and support licenses. If either
 * fails, it switches to the license-notice layout. Otherwise it loads the provider configuration
 * into _ProviderConfigurator, fills the controls and wires the button handlers. Each user edit
 * (enable box, mail recipients, advanced options) writes the configuration back through
 * SaveConfig. A shared TaskSettings event is relayed to the proxy for as long as the control
 * lives.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;

using NWConfig = EllaVan.ChangeReporterConfigurator;

using EllaVan.SnapInLib;
using Microsoft.ManagementConsole;
using sessioninterfaces;
// (using Action = sessioninterfaces.Action: the alias is unused, and no such type is in the tree)

using ADCRLib;
using ADCRLib.AdcrProviderPages;
using ADCRLib.Providers;
using ADCRLib.Controls.AdvancedFormControls;

using System.IO;

namespace EllaVan.GPChangeReporterProvider
	{
	public partial class GPCRUserControl : EllavanUserControl, IFormViewControl
		{
        #region Private Variables
		/// <summary>
		/// Working copy of the provider settings; filled from the proxy's configuration in
		/// LoadConfig and written back in SaveConfig.
		/// </summary>
		private GPCRConfigurator _ProviderConfigurator = new GPCRConfigurator();
        private NativeMethodsHelper NativeMethods;
        /// <summary>
        /// Set in IFormViewControl.Initialize; the methods below dereference it, so they must not
        /// run before that call.
        /// </summary>
        private ProviderFormView formView;

        /// <summary>
        /// Created only in initPageActionsHelper; the change-viewer button handler uses it.
        /// </summary>
        private ProviderPageActionsHelper PageActionsHelper;
         //true if events exists
        bool isLoaded;

        # endregion


        #region Constructor
        public GPCRUserControl()
        {
            InitializeComponent();
            // Dispose in the designer file removes this handler, so each subscription is paired
            // with its removal.
            ADCRLib.AdcrProviderPages.CommonProviderData.TaskSettings.Updated += new EventHandler(OnTaskUpdated);
            Dock = DockStyle.Fill;

        }
        #endregion
        #region  private methods
        /// <summary>
        /// Switches the page to the unlicensed layout: it hides the settings areas and clears and
        /// locks the enable box. It then shows link text chosen by the license type.
        /// </summary>
        private void LoadLicenseType()
        {
            //without license
            _MailRecipientsUserControl.Hide();
            cb_use_Agents.Hide();
            panelMainPageUI.Hide();
            // Setting Checked in code does not raise Click, so the designer's Click handler (which
            // saves) does not run here.
            cbEnable.Checked = false;
            cbEnable.Enabled = false; 
            bool isSupportValid = false;
            sessioninterfaces.LicenseType licenseType = LicenseHelperNMC.IsThisProviderLicensed( eSessionProvider.GPO, ref isSupportValid); 

            // Temporary holder; only its Text and Links are copied onto the page's own link label
            // below.
            LinkLabel renewEllavanSupportlinkLabel = new LinkLabel();
            if (licenseType == LicenseType.Period)
            {
                ADCRLib.Providers.SupportLicenseChecker.GetLicenseNotValidLink(ref renewEllavanSupportlinkLabel, (NWConfig.ProviderReference)formView.ClientProxy);
            }
            else renewEllavanSupportlinkLabel = sessioninterfaces.Shared_Methods.GetLinkLabel(licenseType, eSessionProvider.GPO);
            linkLabelWithoutSupportLicense.Text = renewEllavanSupportlinkLabel.Text;
            linkLabelWithoutSupportLicense.Links.Clear();
            foreach (LinkLabel.Link lnk in renewEllavanSupportlinkLabel.Links)
            {
                linkLabelWithoutSupportLicense.Links.Add(lnk);
            }

            linkLabelWithoutSupportLicense.Show();
        }
        /// <summary>
        /// The form view is kept for proxy access, and the process main window handle is wrapped so
        /// the audit tool can receive it as an argument.
        /// </summary>
        void IFormViewControl.Initialize(FormView e)
        {
            LicenseClickSender = e;
            formView = (ProviderFormView)e;
           
            NativeMethods = new NativeMethodsHelper();

            NativeMethods.SetParentWindowHandler(Process.GetCurrentProcess().MainWindowHandle);
        }

        /// <summary>
        /// Maps a provider display name to its enum by way of the configurator's MetaProviders
        /// entry; the name must exist in MetaProviders.
        /// </summary>
        public sessioninterfaces.eSessionProvider GetProviderTypeEnum(string prov_display_name)
	        {
	        int prov_order =((NWConfig.ChangeReporterConfigurator)
                formView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return sessioninterfaces.Shared_Methods.GetProviderEnumByOrder(prov_order);
	        }
        /// <summary>
        /// Runs on every show of the form view. A missing product license returns early; the
        /// support-license check comes second.
        /// </summary>
        public void LoadConfig()
			{

            string outSupportExpirationDate = string.Empty;
            bool supportLicenseIsValid = SupportLicenseChecker.CheckBuildForValidSupport((NWConfig.ProviderReference)formView.ClientProxy, out outSupportExpirationDate);
            bool licenseIsValid = LicenseHelperNMC.IsThisProviderLicensed(GetProviderTypeEnum(((NWConfig.ProviderReference)formView.ClientProxy).ProviderName));


            if (!licenseIsValid)
                {
                    LoadLicenseType();
                    return;
                }
                //Support is not Active
            if (!supportLicenseIsValid)
            {
                LoadLicenseType();
                // Overwrites the text LoadLicenseType just placed, so the support-expiry message
                // wins when the product license is valid.
                ADCRLib.Providers.SupportLicenseChecker.GetSupportNotValidLinkLabel(outSupportExpirationDate, ref linkLabelWithoutSupportLicense);
                linkLabelWithoutSupportLicense.Show();

                return;
            }


			_ProviderConfigurator.Load( formView.ClientProxy.ProviderConfiguration );
            LoadUI( );
            // Called on every successful load, but it wires handlers only the first time.
            initPageActionsHelper();

			}
        // SaveChanges
        public void SaveConfig()
				{
            try
            {
                // The configuration is sent first and Update follows, so Update sees the new
                // settings. A COMException is shown as a warning and not rethrown, so callers
                // continue.
                formView.ClientProxy.ProviderConfiguration = _ProviderConfigurator.Save();
                formView.ClientProxy.Update();
            }
	        catch(System.Runtime.InteropServices.COMException ex )
				{
                MessageBox.Show(this, ex.Message, ADCRLib.My.Resources.MainCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				}
        private void LoadUI( )
			{

            cb_use_Agents.Checked = _ProviderConfigurator.Configuration.UseAgents;
            // Loading from configuration sets Checked in code, which does not raise Click, so
            // loading does not trigger a save.
            cbEnable.Checked = _ProviderConfigurator.Configuration.EnableProvider;


            LoadMailRecipientsUI();

            // May force cbEnable off when the schedule task is managed; this changes only the box,
            // not Configuration.EnableProvider.
            DoUpdateDisabledControls( );
            }

        private void LoadMailRecipientsUI()
        {
            // Binds the recipient editor to the same Configuration object that SaveConfig
            // serializes, so edits there are saved by the handler below.
            _MailRecipientsUserControl.InitializeMailRecipientsProvider(_ProviderConfigurator.Configuration);
            _MailRecipientsUserControl.MailRecipientsChangedEvent +=
                MailRecipientsChangedHandler;
        }
        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

        private void checkedChangedHandler(object sender, EventArgs e)
            {
            }
        private void update_selectedcbHandler(object sender, EventArgs e)
            {
            // Copies the agent box into the configuration and saves at once.
            _ProviderConfigurator.Configuration.UseAgents = cb_use_Agents.Checked;
            SaveConfig();
            }

        private void OnTaskUpdated(object o, EventArgs e)
        {
            // Passes the shared TaskSettings event through to the proxy with the original sender
            // and arguments.
            formView.ClientProxy.UpdateProvider(o, e);
        }

        /// <summary>
        /// A task counts as managed when its flags include Managed, whatever other flags it has.
        /// A managed task forces reporting off and disables both areas; otherwise they follow the
        /// enable box.
        /// </summary>
        private void DoUpdateDisabledControls()
        {
            if ((((NWConfig.ProviderReference)formView.ClientProxy).ScheduleTask.Flags & EllaVanLib.TaskScheduler.TaskFlags.Managed) != EllaVanLib.TaskScheduler.TaskFlags.Managed)
            {
                _MailRecipientsUserControl.Enabled = cbEnable.Checked;
                panelMainPageUI.Enabled = cbEnable.Checked;
            }
            else
            {
                cbEnable.Checked = false;
                _MailRecipientsUserControl.Enabled = false;
                panelMainPageUI.Enabled = false;
            }
        }

        /// <summary>
        /// Dispatches by link Name; a link matching neither resource name does nothing.
        /// </summary>
        void linkLabelWithoutSupportLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Link.Name == ADCRLib.My.Resources.EllaVanTSC_EX)
            {
                Shared_Methods.RunEllaVanSalesURL();
            }


            if (e.Link.Name == ADCRLib.My.Resources.WhereToBuy)
            {
                Shared_Methods.RunEllaVanOrderSupportURL(ADCRLib.My.Resources.GPO);
            }
        }

        private void auditWizardUserControl_RunAuditButtonClickedEvent()
        {
            #region try
                try
                {	
                    ProcessStartInfo processInfo = new ProcessStartInfo(); 
                    // The existence check below joins directory and file name with no separator,
                    // so this path must end with one.
                    processInfo.WorkingDirectory = CommonSharedFunctions.get_path(ADCRLib.My.Resources.DataPath);
                    processInfo.FileName = ADCRLib.My.Resources.Audit_exe;

                    // Concatenates the resource prefixes, the provider GUID and the main window
                    // handle into one argument string.
                    processInfo.Arguments = ADCRLib.My.Resources.cr_guid + GPCR_GUID.GUID_STRING + ADCRLib.My.Resources.win_handle_type + NativeMethods.Handle.ToString();

                    if (!File.Exists(processInfo.WorkingDirectory + processInfo.FileName))
                    {
                        MessageBox.Show(ADCRLib.My.Resources.FileNofounderr, ADCRLib.My.Resources.FileNotFoundcapt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // The throw skips the launch; the catch below traces it after the user has
                        // seen the message box.
                        throw new Exception(ADCRLib.My.Resources.FileNofounderr);
                    }
                    Process prc = Process.Start(processInfo);
                    // Blocks the UI thread until the audit tool exits.
                    prc.WaitForExit();
                }
                catch( Exception e )
                {
                    Trace.TraceError( ADCRLib.My.Resources.auditWizardUserControl_RunAuditButtonClickedEvent, e.Message );
                }
            #endregion
        }

        private void AdvancedConfiguring()
        {
            // The dialog starts from the current SCOM integration setting.
            AdvancedGPCRUserControl advControl = new AdvancedGPCRUserControl(_ProviderConfigurator.Configuration.bSCOMIntegrationGPCR);

            AdvancedForm frm = new AdvancedForm(advControl);
            frm.ShowDialog(this);
            // The setting is copied back only on OK, but the configuration is saved whether or not
            // the dialog was cancelled.
            if (frm.DialogResult == DialogResult.OK)
            {
               _ProviderConfigurator.Configuration.bSCOMIntegrationGPCR = advControl.bSCOMIntegrationGPCR;
                
            }
            SaveConfig();
        }
        private void initPageActionsHelper()
        {
            // isLoaded keeps repeated LoadConfig calls from attaching these button handlers more
            // than once.
            if (!isLoaded)
            {
                PageActionsHelper = new ProviderPageActionsHelper(eSessionProvider.GPO, ((NWConfig.ProviderReference)this.formView.ClientProxy).ManagedObjectDisplayName);
                auditWizardUserControl.RunAuditButtonClickedEvent += 
                    new ADCRLib.Controls.ProviderPageContols.AuditWizardUserControl.RunAuditButtonClicked(auditWizardUserControl_RunAuditButtonClickedEvent);
                
                changeViewerUserControl1.RunChangeViewerButtonClickedEvent += 
                    delegate { PageActionsHelper.RunChangeViewer(); };
                
                                changeViewerUserControl1.LinkViewSRSClickedEvent += 
                    new ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl.LinkViewSRSClicked( 
                        changeViewerUserControl1_LinkViewSRSClickedEvent);

                
                advancedOptionsUserControl1.AdvancedOptionsButtomClickedEvent += new ADCRLib.Controls.ProviderPageContols.AdvancedOptionsUserControl.AdvancedOptionsButtomClicked(AdvancedConfiguring);
                
                isLoaded = true;
            }
        }

        private void changeViewerUserControl1_LinkViewSRSClickedEvent()
        {
            // Sends a notification, tagged with this page's proxy, to the scope node.
            NotifyEventArgs MMCEvent = new NotifyEventArgs();
            MMCEvent.Tag = this.formView.ClientProxy;
            MMCEvent.Action = ActionType.NWMessage;

            ((BaseScopeNode)((Microsoft.ManagementConsole.View)this.formView).ScopeNode).NotifyNodes(this.formView, MMCEvent);
        }
        /// <summary>
        /// Exposes a stored window handle as an IWin32Window; Handle is IntPtr.Zero until
        /// SetParentWindowHandler is called.
        /// </summary>
        private sealed class NativeMethodsHelper : IWin32Window
        {
            private IntPtr Win32wnd;
       

            public IntPtr Handle
            {
                get
                {
                    return Win32wnd;
                }
            }

            public void SetParentWindowHandler(IntPtr parentHandle)
            {
                this.Win32wnd = parentHandle;
            }
        }
        #endregion
			}
		}
