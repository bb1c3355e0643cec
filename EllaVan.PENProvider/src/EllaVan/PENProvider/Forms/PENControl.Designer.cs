namespace EllaVan.PENProvider.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using EllaVan.ChangeReporterConfigurator;
    using EllaVan.ChangeReporterProviderInterfaces;
    using EllaVan.PENProvider.PENConfiguration;
    using sessioninterfaces;
    using EllaVanLib;
    using EllaVanLib.DirectoryObjectPicker;
    using PENLib;
    using PENLib.Utils;
    using ADCRLib.Providers;

    /// <summary>
    /// Provides form view control from Password Expiration Notifier provider
    /// </summary>
    public class PENControl : UserControl, Microsoft.ManagementConsole.IFormViewControl
    {
        #region FIELDS
        /// <summary>
        /// Configurator of the Password Expiration Notifier provider
        /// </summary>
        private readonly PENConfigurator objPenConfigurator = new PENConfigurator();
        /// <summary>
        /// Represents current form view of Change Reporter Configurator
        /// </summary>
        private ProviderFormView objFormView;
        /// <summary>
        /// Client proxy of the provider
        /// </summary>
        private IChangeReporterProviderClientProxy objClientProxy;
        /// <summary>
        /// Is first initialization of form controls
        /// </summary>
        private bool bFirstInit = true;
        /// <summary>
        /// Is the form not yet initialized, so changes are not saved
        /// </summary>
        private bool bFormNotInitialized = true;
        /// <summary>
        /// Is added provider
        /// </summary>
        private bool bAddedProvider = false;
        /// <summary>
        /// Is correct Active Directory path
        /// </summary>
        private bool bIsCorrectADPath = false;
        /// <summary>
        /// Is EE Version on Serial Key
        /// </summary>
        bool _bIsEEVersionOnSerialKey = false;
        /// <summary>
        /// Are commercial controls disabled
        /// </summary>
        bool _bCommercialControlsDisabled = false;
        /// <summary>
        /// Designer components
        /// </summary>
        private readonly IContainer components;
        #endregion

        #region CONSTS
        /// <summary>
        /// Separator for delimitation of values in the string
        /// </summary>
        public const string Separator = ",;";
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Create new instance of <see cref="PENControl"/>
        /// </summary>
        public PENControl()
        {
            this.InitializeComponent();
            this.Dock = DockStyle.Fill;
            labelInfo.Text = DialogResources.GetDialogText09();
            lbRecipientsHint.Text = DialogResources.GetDialogText01();
            _bIsEEVersionOnSerialKey = AD_Utils.IsFullVersion(ResourceStrings.GetProductName());
            PENLib.Program.MbFullVersion = _bIsEEVersionOnSerialKey;
            PENLib.Program.IsConsoleRun = true;
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Initialize the PEN configurator form view.
        /// </summary>
        /// <param name="view">Current form view of Change Reporter configurator.</param>
        void Microsoft.ManagementConsole.IFormViewControl.Initialize(Microsoft.ManagementConsole.FormView view)
        {
            objFormView = (ProviderFormView)view;
            objFormView.Hide += new System.EventHandler(this.PENControlHide);
            objFormView.Shutdown += this.PENControlHide;
        }

        private void PENControlHide(object sender, EventArgs e)
        {
            bool bIsLicenced = LicenseHelperNMC.IsThisProviderLicensed(GetProviderEnum(((ProviderReference)objFormView.ClientProxy).ProviderName));
            if (!bIsLicenced)
                return;
            if (string.IsNullOrEmpty(ebRecepients.Text))
                chbNotifyAdmins.Checked = false;
            if (objPenConfigurator.Configuration.lstOUs.Count == 0)
            {
                cbSettForReplicObjs.Checked = false;
                btnEditReplicObjs.Enabled = false;
            }
            if (objPenConfigurator.Configuration.lstGroups.Count == 0)
            {
                chbFilterSmnNtfctnsByGr.Checked = false;
                btnEditGroup.Enabled = false;
            }
            SaveChanges();
        }

        /// <summary>
        /// Intermediate storage of configuration
        /// </summary>
        private void SaveChanges()
        {
            if (!this.bFormNotInitialized)
            {
                try
                {
                    this.objFormView.ClientProxy.ProviderConfiguration = this.objPenConfigurator.Save();
                    this.objFormView.ClientProxy.Update();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    MessageBox.Show(this, ex.Message, DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private eSessionProvider GetProviderEnum(string ProviderName)
        {
            int iProviderOrder = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)this.objFormView.ClientProxy.ChangeReporterConfigurator).MetaProviders[ProviderName].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(iProviderOrder);
        }

        private void ShowMessageForProviderLic()
        {
            Control curCtrl;
            foreach (Control ctrl in this.Controls)
            {
                curCtrl = ctrl;
                if (curCtrl is Label || curCtrl is CheckBox || curCtrl is Button || curCtrl is TextBox || curCtrl is RadioButton)
                {
                    if (curCtrl.Name != StringDecoder.DecodeString(-2137957469) && curCtrl.Name != StringDecoder.DecodeString(-2137957450) && !(curCtrl is LinkLabel))
                        curCtrl.Visible = false;
                }
            }

            bool IsProviderLicInstalled = false;
            sessioninterfaces.LicenseType eLicType = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.PasswordExpirationsProvider,
                ref IsProviderLicInstalled);
            LinkLabel llLink = Shared_Methods.GetLinkLabel(eLicType, eSessionProvider.PasswordExpirationsProvider);
            lbLicense.Text = llLink.Text;
            lbLicense.Links.Clear();
            foreach (LinkLabel.Link link in llLink.Links)
                this.lbLicense.Links.Add(link);
            lbLicense.Show();
        }

        /// <summary>
        /// Load a configuration of the PEN provider from the Change Reporter Service.
        /// </summary>
        public void LoadConfig()
        {
            bool bIsLicenced = LicenseHelperNMC.IsThisProviderLicensed(GetProviderEnum(((ProviderReference)objFormView.ClientProxy).ProviderName));
            if (!bIsLicenced)
            {
                ShowMessageForProviderLic();
                return;
            }
            this.objPenConfigurator.Load(this.objFormView.ClientProxy.ProviderConfiguration);
            this.bIsCorrectADPath = GetIsCorrectADPath();
            this.bFirstInit = true;
            this.InitializeTemplates();
            this.InitializeForm();
            this.bFirstInit = false;
        }

        private bool GetIsCorrectADPath()
        {
            ProviderReference provRef = (ProviderReference)this.objFormView.ClientProxy;
            ManagedObject mo = (ManagedObject)provRef.ManagedObject;
            if (mo.TypeName.ToLower() == StringDecoder.DecodeString(-2137957448) || mo.TypeName.ToLower() == StringDecoder.DecodeString(-2137957488))
                return true;
            return false;
        }

        /// <summary>
        /// Initialize form control using configuration of the PEN provider.
        /// </summary>
        private void InitializeForm()
        {
            bool bUseAlterFromAddr;
            string recepients = GetRecepients();
            ebRecepients.Text = recepients;
            objPenConfigurator.Configuration.DomainName = GetDomainName(this.objFormView.ClientProxy);
            this.cbAccounts.Checked = this.objPenConfigurator.Configuration.BNotifyManagersOnlyAboutAccounts;
            this.tbAdmNotificationDays.Text = this.objPenConfigurator.Configuration.DayExpPeriodAdmNotify.ToString();
            this.rbSingleUsrExp.Checked = this.objPenConfigurator.Configuration.bSingleUsrExp;
            this.rbPeriodicUsrOrAcntExp.Checked = !this.objPenConfigurator.Configuration.bSingleUsrExp;
            this.chbSendUsrCCToManager.Checked = this.objPenConfigurator.Configuration.bNotifyManagers;
            this.btnEditMngrTemp.Enabled = this.chbSendUsrCCToManager.Checked;
            this.tbUsrMailFrom.Text = this.objPenConfigurator.Configuration.StrAlterFrom;
            bUseAlterFromAddr = this.objPenConfigurator.Configuration.BUseAlterFromAddress;
            this.tbUsrMailFrom.Enabled = bUseAlterFromAddr;
            this.chbUsr.Checked = bUseAlterFromAddr;
            if (this.objPenConfigurator.Configuration._nDayExpPeriodNotify.Length == 4)
            {
                this.ebFirstInterval.Text = this.objPenConfigurator.Configuration._nDayExpPeriodNotify[0].ToString();
                this.cntbFirstInterval.Text = this.objPenConfigurator.Configuration._nDayExpPeriodNotify[1].ToString();
                this.cntbSecondInterval.Text = this.objPenConfigurator.Configuration._nDayExpPeriodNotify[2].ToString();
                this.cntbThirdInterval.Text = this.objPenConfigurator.Configuration._nDayExpPeriodNotify[3].ToString();
            }
            this.chbNotifyAdmins.Checked = this.objPenConfigurator.Configuration.bNotifyAdmins;
            this.chbNotifyUsers.Checked = this.objPenConfigurator.Configuration.bNotifyUser;
            this.cbSettForReplicObjs.Checked = this.objPenConfigurator.Configuration.bFilterByOU;
            this.chbFilterSmnNtfctnsByGr.Checked = this.objPenConfigurator.Configuration.bFilterByGroup;
            this.chbEnProv.Checked = this.objPenConfigurator.Configuration.EnableProvider;
            this.chbSingleAccountExpiration.Checked = this.objPenConfigurator.Configuration.BSingleAccountExp;
            this.ebDayOfAccExpNotify.Text = this.objPenConfigurator.Configuration.nDayAccountExpPeriod.ToString();
            OnChanged_SingleAccountExpiration(this.chbSingleAccountExpiration.Checked);
            if (this.chbEnProv.Checked)
            {
                this.lbAdmNotificationDays.Enabled = true;
                this.lbAdmNotificationPeriod.Enabled = true;
                this.tbAdmNotificationDays.Enabled = true;
                this.lbProviderSetup.Enabled = true;
                this.btnProviderSetup.Enabled = true;
                EnableControls();
            }
            else
            {
                DisableControls(false);
            }

            if (this.bIsCorrectADPath)
            {
                cbSettForReplicObjs.Visible = false;
                btnEditReplicObjs.Visible = false;
                if (!this.bAddedProvider)
                {
                    AddOwnerList();
                }
                ProviderReference provRef = (ProviderReference)this.objFormView.ClientProxy;
                ManagedObject mo = (ManagedObject)provRef.ManagedObject;
                this.objPenConfigurator.Configuration.bIsOU = true;
                this.objPenConfigurator.Configuration.bFilterByOU = true;
                this.objPenConfigurator.Configuration.lstOUs.Clear();
                this.objPenConfigurator.Configuration.lstOUs.Add(mo.DisplayName);
                SaveChanges();
            }

            chbSendSMS.Checked = objPenConfigurator.Configuration.SendSms;
            OnChanged_chbEnProv(null, null);
            btnEditTemplateSMS.Enabled = chbSendSMS.Checked;
            chbUseCSV.Checked = objPenConfigurator.Configuration.IsUseCSV;
            chbUseCSV.Enabled = objPenConfigurator.Configuration.bNotifyAdmins;
            lbRecipientsHint.Enabled = objPenConfigurator.Configuration.bNotifyAdmins;
            btnTesting.Enabled = objPenConfigurator.Configuration.bNotifyAdmins;
            this.bFormNotInitialized = false;
        }

        /// <summary>
        /// Moves the group filter and provider setup controls up when the organizational unit filter is hidden.
        /// </summary>
        private void AddOwnerList()
        {
            int shift = this.btnEditGroup.Bottom - this.btnEditReplicObjs.Bottom;
            SetShiftUp(this.btnEditGroup, 0, -shift);
            SetShiftUp(this.chbFilterSmnNtfctnsByGr, 0, -shift);
            SetShiftUp(this.lbProviderSetup, 0, -shift);
            SetShiftUp(this.btnProviderSetup, 0, -shift);
            this.bAddedProvider = true;
        }

        /// <summary>
        /// Number of pixels to move the control of the GUI.
        /// </summary>
        /// <param name="ctrl">The control to move.</param>
        /// <param name="horizontalIndent">The horizontal indent.</param>
        /// <param name="verticalIndent">The vertical indent.</param>
        private void SetShiftUp(Control ctrl, int horizontalIndent, int verticalIndent)
        {
            ctrl.Location = new Point(ctrl.Location.X + horizontalIndent, ctrl.Location.Y + verticalIndent);
        }

        private string GetRecepients()
        {
            string recepients = string.Empty;
            List<MailAddress> lstCheckedMails = objPenConfigurator.Configuration.MailAddresses.FindAll((MailAddress addr) =>
            {
                return addr.Checked;
            });
            foreach (MailAddress mail in lstCheckedMails)
            {
                recepients += lstCheckedMails.IndexOf(mail) != lstCheckedMails.Count - 1 ? mail.Mail + StringDecoder.DecodeString(-2137957386).ToCharArray()[0] : mail.Mail;
            }
            return recepients;
        }

        private void DisableControls(bool Enabled)
        {
            OnChanged_SingleAccountExpiration(Enabled);
            chbNotifyAdmins.Enabled = Enabled;
            ebRecepients.Enabled = Enabled;
            btnTesting.Enabled = Enabled;
            lbRecipientsHint.Enabled = Enabled;
            chbNotifyUsers.Enabled = Enabled;
            rbSingleUsrExp.Enabled = Enabled;
            ebFirstInterval.Enabled = Enabled;
            lbFirstInterval.Enabled = Enabled;
            btnEditTemplateExpDay.Enabled = Enabled;
            rbPeriodicUsrOrAcntExp.Enabled = Enabled;
            cntbFirstInterval.Enabled = Enabled;
            lbDaysFirstInterval.Enabled = Enabled;
            btnEditFirstInterval.Enabled = Enabled;
            lbSecondInterval.Enabled = Enabled;
            cntbSecondInterval.Enabled = Enabled;
            lbDaysSecondInterval.Enabled = Enabled;
            btnEditSecondInterval.Enabled = Enabled;
            lbThirdInterval.Enabled = Enabled;
            cntbThirdInterval.Enabled = Enabled;
            lbDaysThirdInterval.Enabled = Enabled;
            btnEditThirdInterval.Enabled = Enabled;
            cbSettForReplicObjs.Enabled = Enabled;
            btnEditReplicObjs.Enabled = Enabled;
            chbFilterSmnNtfctnsByGr.Enabled = Enabled;
            btnEditGroup.Enabled = Enabled;
            lbProviderSetup.Enabled = Enabled;
            btnProviderSetup.Enabled = Enabled;
            lbAdmNotificationDays.Enabled = Enabled;
            lbAdmNotificationPeriod.Enabled = Enabled;
            tbAdmNotificationDays.Enabled = Enabled;
            chbSendSMS.Enabled = Enabled;
            btnEditTemplateSMS.Enabled = Enabled;
            chbSendUsrCCToManager.Enabled = Enabled;
        }

        /// <summary>
        /// OnChanged event chbEnProv
        /// </summary>
        private void OnChanged_chbEnProv(object sender, EventArgs e)
        {
            chbUseCSV.Enabled = chbEnProv.Checked && chbNotifyAdmins.Checked;
            if (chbEnProv.Checked)
            {
                this.chbNotifyAdmins.Enabled = true;
                this.chbNotifyUsers.Enabled = true;
                this.chbSendUsrCCToManager.Enabled = true;
                btnEditMngrTemp.Enabled = chbSendUsrCCToManager.Checked;
                this.cbSettForReplicObjs.Enabled = true;
                this.chbFilterSmnNtfctnsByGr.Enabled = true;
                this.lbAdmNotificationDays.Enabled = true;
                this.lbAdmNotificationPeriod.Enabled = true;
                this.tbAdmNotificationDays.Enabled = true;
                this.lbProviderSetup.Enabled = true;
                this.btnProviderSetup.Enabled = true;
                this.chbSendSMS.Enabled = true;
                this.btnEditTemplateSMS.Enabled = true;
                this.EnableControls();
                if (this._bCommercialControlsDisabled)
                    DisableCommercialControls();

                this.chbSingleAccountExpiration.Enabled = true;
                this.chbUsr.Enabled = true;
                this.tbUsrMailFrom.Enabled = this.chbUsr.Checked;
                this.btnEditorAlterFromPen.Enabled = this.chbUsr.Checked;
                this.chbSingleAccountExpiration.Enabled = true;
                this.cbAccounts.Enabled = true;
                this.EnableAccountExpirationControls(this.chbSingleAccountExpiration.Checked);
            }
            else
            {
                this.chbSingleAccountExpiration.Enabled = false;
                this.cbAccounts.Enabled = false;
                this.chbUsr.Enabled = false;
                this.tbUsrMailFrom.Enabled = false;
                this.btnEditorAlterFromPen.Enabled = false;
                this.DisableControls(false);
                this.chbSingleAccountExpiration.Enabled = false;
                this.EnableAccountExpirationControls(false);
                this.btnEditMngrTemp.Enabled = false;
            }
            if (this.bFirstInit)
                return;
            this.objPenConfigurator.Configuration.EnableProvider = this.chbEnProv.Checked;
            this.SaveChanges();
        }

        private void EnableControls()
        {
            if (this.chbNotifyAdmins.Checked)
            {
                this.ebRecepients.Enabled = true;
                this.btnTesting.Enabled = true;
                this.lbRecipientsHint.Enabled = true;
            }

            if (this.chbNotifyUsers.Checked)
            {
                this.rbPeriodicUsrOrAcntExp.Enabled = true;
                this.rbSingleUsrExp.Enabled = true;
                if (this.rbSingleUsrExp.Checked)
                {
                    this.ebFirstInterval.Enabled = true;
                    this.lbFirstInterval.Enabled = true;
                    this.btnEditTemplateExpDay.Enabled = true;
                }
                else if (this.rbPeriodicUsrOrAcntExp.Checked)
                {
                    this.EnablePeriodicControls(true);
                }
            }

            if (this.cbSettForReplicObjs.Checked)
                this.btnEditReplicObjs.Enabled = true;
            if (this.chbFilterSmnNtfctnsByGr.Checked)
                this.btnEditGroup.Enabled = true;
        }

        /// <summary>
        /// Enables or disables the controls of the periodic user notifications.
        /// </summary>
        private void EnablePeriodicControls(bool Enable)
        {
            this.cntbFirstInterval.Enabled = Enable;
            this.lbDaysFirstInterval.Enabled = Enable;
            this.btnEditFirstInterval.Enabled = Enable;
            this.lbSecondInterval.Enabled = Enable;
            this.cntbSecondInterval.Enabled = Enable;
            this.lbDaysSecondInterval.Enabled = Enable;
            this.btnEditSecondInterval.Enabled = Enable;
            this.lbThirdInterval.Enabled = Enable;
            this.cntbThirdInterval.Enabled = Enable;
            this.lbDaysThirdInterval.Enabled = Enable;
            this.btnEditThirdInterval.Enabled = Enable;
        }

        /// <summary>
        /// OnChanged event chbNotifyAdmins
        /// </summary>
        private void chbNotifyAdmins_CheckedChanged(object sender, EventArgs e)
        {
            this.ebRecepients.Enabled = this.chbNotifyAdmins.Checked;
            this.btnTesting.Enabled = this.chbNotifyAdmins.Checked;
            this.lbRecipientsHint.Enabled = this.chbNotifyAdmins.Checked;
            this.chbUseCSV.Enabled = this.chbNotifyAdmins.Checked;
            if (this.bFirstInit)
                return;
            this.objPenConfigurator.Configuration.bNotifyAdmins = this.chbNotifyAdmins.Checked;
            this.SaveChanges();
        }

        /// <summary>
        /// OnChanged event chbNotifyUsers
        /// </summary>
        private void OnChanged_chbNotifyUsers(object sender, EventArgs e)
        {
            if (this.chbNotifyUsers.Checked)
            {
                this.rbPeriodicUsrOrAcntExp.Enabled = true;
                this.rbSingleUsrExp.Enabled = true;
                this.OnChanged_SingleAccountExpiration(true);
                this.objPenConfigurator.Configuration.bNotifyUser = true;
                this.SaveChanges();
                if (this.rbSingleUsrExp.Checked)
                {
                    this.ebFirstInterval.Enabled = true;
                    this.lbFirstInterval.Enabled = true;
                    this.btnEditTemplateExpDay.Enabled = true;
                    return;
                }
                if (this.rbPeriodicUsrOrAcntExp.Checked)
                    this.EnablePeriodicControls(true);
                return;
            }
            this.objPenConfigurator.Configuration.bNotifyUser = false;
            this.SaveChanges();
            this.rbSingleUsrExp.Enabled = false;
            this.ebFirstInterval.Enabled = false;
            this.OnChanged_SingleAccountExpiration(false);
            this.lbFirstInterval.Enabled = false;
            this.btnEditTemplateExpDay.Enabled = false;
            this.rbPeriodicUsrOrAcntExp.Enabled = false;
            this.EnablePeriodicControls(false);
        }

        /// <summary>
        /// OnChanged event rbSingleUsrExp
        /// </summary>
        private void OnChanged_rbSingleUsrExp(object sender, EventArgs e)
        {
            if (this.rbSingleUsrExp.Checked)
            {
                this.ebFirstInterval.Enabled = true;
                this.lbFirstInterval.Enabled = true;
                this.btnEditTemplateExpDay.Enabled = true;
                this.objPenConfigurator.Configuration.bSingleUsrExp = true;
                this.objPenConfigurator.Configuration.BSingleAccountExp = false;
                this.SaveChanges();
            }
            else
            {
                this.ebFirstInterval.Enabled = false;
                this.lbFirstInterval.Enabled = false;
                this.btnEditTemplateExpDay.Enabled = false;
                this.objPenConfigurator.Configuration.bSingleUsrExp = false;
                this.SaveChanges();
            }
            if (string.IsNullOrEmpty(this.ebFirstInterval.Text))
                this.ebFirstInterval.Text = ResourceStrings.GetLocalizedText06();
        }

        /// <summary>
        /// OnChanged event rbPeriodicUsrOrAcntExp
        /// </summary>
        private void OnChanged_rbPeriodicUsrOrAcntExp(object sender, EventArgs e)
        {
            if (this.rbPeriodicUsrOrAcntExp.Checked)
            {
                this.EnablePeriodicControls(true);
                if (this.objPenConfigurator.Configuration._nDayExpPeriodNotify.Length != 4)
                    this.objPenConfigurator.Configuration._nDayExpPeriodNotify = arrNotifDayOrder();
                this.objPenConfigurator.Configuration.bSingleUsrExp = false;
                this.SaveChanges();
                return;
            }
            this.EnablePeriodicControls(false);
            this.objPenConfigurator.Configuration.bSingleUsrExp = true;
            this.SaveChanges();
        }

        /// <summary>
        /// Branch setting mail recepients
        /// </summary>
        private void recepients_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            this.ebRecepients.Text = this.ebRecepients.Text.Replace(StringDecoder.DecodeString(-2137957379), string.Empty);
            string[] arrMails = this.ebRecepients.Text.Split(StringDecoder.DecodeString(-2137957386).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            List<MailAddress> reservedCollectionOfMails = new List<MailAddress>();
            foreach (string mail in arrMails)
            {
                MailAddress address = new MailAddress();
                address.Checked = true;
                address.Mail = mail.Trim();
                reservedCollectionOfMails.Add(address);
            }
            objPenConfigurator.Configuration.MailAddresses = reservedCollectionOfMails;
            this.SaveChanges();
        }

        /// <summary>
        /// LostFocus event ebFirstInterval
        /// </summary>
        private void ebFirstInterval_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nFirstDays;
            if (!int.TryParse(this.ebFirstInterval.Text, out nFirstDays))
                return;
            this.objPenConfigurator.Configuration._nDayExpPeriodNotify[0] = nFirstDays;
            this.SaveChanges();
        }

        /// <summary>
        /// LostFocus event tbAdmNotificationDays
        /// </summary>
        private void tbAdmNotificationDays_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nAdmDays;
            if (!int.TryParse(this.tbAdmNotificationDays.Text, out nAdmDays))
                return;
            this.objPenConfigurator.Configuration.DayExpPeriodAdmNotify = nAdmDays;
            this.SaveChanges();
        }

        /// <summary>
        /// LostFocus event cntbFirstInterval
        /// </summary>
        private void cntbFirstInterval_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nDays;
            if (!int.TryParse(this.cntbFirstInterval.Text, out nDays))
                return;
            this.objPenConfigurator.Configuration._nDayExpPeriodNotify[1] = nDays;
            this.SaveChanges();
        }

        /// <summary>
        /// LostFocus event cntbSecondInterval
        /// </summary>
        private void cntbSecondInterval_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nDays;
            if (!int.TryParse(this.cntbSecondInterval.Text, out nDays))
                return;
            this.objPenConfigurator.Configuration._nDayExpPeriodNotify[2] = nDays;
            this.SaveChanges();
        }

        /// <summary>
        /// OnChanged event cntbThirdInterval
        /// </summary>
        private void OnChanged_cntbThirdInterval(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nAdmNtfctnDays;
            if (!int.TryParse(this.cntbThirdInterval.Text, out nAdmNtfctnDays))
                return;
            this.objPenConfigurator.Configuration._nDayExpPeriodNotify[3] = nAdmNtfctnDays;
            this.SaveChanges();
        }

        private void OnValChanged_cntbThirdInterval(object sender, EventArgs e)
        {
        }

        private void OnLinkClicked_lbLicense(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Link.Name == StringDecoder.DecodeString(-2137957435))
            {
                IChangeReporterProviderLicInfo licInfo = ((ProviderReference)objFormView.ClientProxy).ProviderLicInfo;
                string[] arrstrProdCodes = licInfo.ProductCodes;
                string prodCode = licInfo.ProductCode;
                string appName = licInfo.ProductName;
                _bIsEEVersionOnSerialKey = AD_Utils.IsFullVersion(prodCode);
                int major, minor;
                AD_Utils.GetProductVersionByAssembly(Assembly.GetExecutingAssembly(), out major, out minor);
                LicenseHelper hlp = new LicenseHelper(prodCode, appName, arrstrProdCodes, true, _bIsEEVersionOnSerialKey, major, minor);
                hlp.CheckLicense();
            }
            if (e.Link.Name == StringDecoder.DecodeString(-2137957430))
            {
                System.Diagnostics.Process.Start(StringDecoder.DecodeString(-2137957410));
            }
        }

        /// <summary>
        /// Values array to save it on main configuration provider
        /// </summary>
        private int[] arrNotifDayOrder()
        {
            int[] arrNtfctnArray = new int[4];

            arrNtfctnArray[0] = int.Parse(ebFirstInterval.Text);
            arrNtfctnArray[1] = int.Parse(cntbFirstInterval.Text);
            arrNtfctnArray[2] = int.Parse(cntbSecondInterval.Text);
            arrNtfctnArray[3] = int.Parse(cntbThirdInterval.Text);

            return arrNtfctnArray;
        }

        /// <summary>
        /// Checks the full version; otherwise shows a message and disables the commercial controls.
        /// </summary>
        private bool CheckFullVersion()
        {
            if (!this._bIsEEVersionOnSerialKey)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DisableCommercialControls();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Editor of the single expiration day template
        /// </summary>
        private void OnClick_btnEditTemplateExpDay(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            PenTemplateEditor dlg = new PenTemplateEditor(GetTaskInfo(), objPenConfigurator.Configuration.UserReportTemplates[0]);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Editor of the first interval template
        /// </summary>
        private void OnClick_btnEditFirstInterval(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            PenTemplateEditor dlg = new PenTemplateEditor(GetTaskInfo(), objPenConfigurator.Configuration.UserReportTemplates[1]);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Editor of the second interval template
        /// </summary>
        private void OnClick_btnEditSecondInterval(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            PenTemplateEditor dlg = new PenTemplateEditor(GetTaskInfo(), objPenConfigurator.Configuration.UserReportTemplates[2]);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Editor of the third interval template
        /// </summary>
        private void OnClick_btnEditThirdInterval(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            PenTemplateEditor dlg = new PenTemplateEditor(GetTaskInfo(), objPenConfigurator.Configuration.UserReportTemplates[3]);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Editor of the account expiration template
        /// </summary>
        private void btnEditorAccountExpT_Click(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            PenTemplateEditor dlg = new PenTemplateEditor(GetTaskInfo(), objPenConfigurator.Configuration.AccountExpTemplate);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Editor of the manager notification template
        /// </summary>
        private void OnClick_btnEditMngrTemp(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;
            CTemplateEditorDlg dlg = new CTemplateEditorDlg(objPenConfigurator.Configuration.ManagerReportTemplate);
            dlg.ShowDialog();
        }

        #region CHECK SHOW MESSAGE FOR PAID PROVIDER
        /// <summary>
        /// Filter by organizational units, a feature of the full version
        /// </summary>
        private void chbSelectProv_Changed(object sender, EventArgs e)
        {
            if (!this._bIsEEVersionOnSerialKey)
            {
                if (this.cbSettForReplicObjs.Checked)
                {
                    this.cbSettForReplicObjs.Checked = false;
                    this.cbSettForReplicObjs.Enabled = false;
                    this.btnEditReplicObjs.Enabled = false;
                    this.objPenConfigurator.Configuration.bFilterByOU = false;
                    this.SaveChanges();
                    MessageBox.Show(DialogResources.GetDialogText18(), DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.DisableCommercialControls();
                }
                return;
            }
            if (this.cbSettForReplicObjs.Checked)
            {
                this.btnEditReplicObjs.Enabled = true;
                if (this.bFirstInit)
                    return;
                this.objPenConfigurator.Configuration.bFilterByOU = true;
                this.SaveChanges();
                return;
            }
            this.btnEditReplicObjs.Enabled = false;
            if (this.bFirstInit)
                return;
            this.objPenConfigurator.Configuration.bFilterByOU = false;
            this.SaveChanges();
        }

        /// <summary>
        /// Filter by groups, a feature of the full version
        /// </summary>
        private void chbFilterSmnNtfctnsByGr_Changed(object sender, EventArgs e)
        {
            if (!this._bIsEEVersionOnSerialKey)
            {
                if (this.chbFilterSmnNtfctnsByGr.Checked)
                {
                    this.chbFilterSmnNtfctnsByGr.Checked = false;
                    this.chbFilterSmnNtfctnsByGr.Enabled = false;
                    this.btnEditGroup.Enabled = false;
                    this.objPenConfigurator.Configuration.bFilterByGroup = false;
                    this.SaveChanges();
                    MessageBox.Show(DialogResources.GetDialogText18(), DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.DisableCommercialControls();
                }
                return;
            }
            if (this.chbFilterSmnNtfctnsByGr.Checked)
            {
                this.btnEditGroup.Enabled = true;
                if (this.bFirstInit)
                    return;
                this.objPenConfigurator.Configuration.bFilterByGroup = true;
                this.SaveChanges();
                return;
            }
            this.btnEditGroup.Enabled = false;
            if (this.bFirstInit)
                return;
            this.objPenConfigurator.Configuration.bFilterByGroup = false;
            this.SaveChanges();
        }

        /// <summary>
        /// Controls for editing additional email templates for single notify.
        /// </summary>
        /// <param name="Enable">Enable is true and disable flags is false</param>
        private void OnChanged_SingleAccountExpiration(bool Enable)
        {
        }

        /// <summary>
        /// Selection of the organizational units to filter by
        /// </summary>
        private void OnClick_btnEditReplicObjs(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;

            ADUtils.EditList(this.objPenConfigurator.Configuration.lstOUs, SelectionDialogType.lstContainer,
                             false, ResourceStrings.GetLocalizedText07());

            if (this.objPenConfigurator.Configuration.lstOUs.Count == 0)
            {
                cbSettForReplicObjs.Checked = false;
                this.btnEditReplicObjs.Enabled = false;
            }
            this.SaveChanges();
        }

        /// <summary>
        /// Selection of the groups to filter by
        /// </summary>
        private void OnClick_btnEditGroup(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            if (!CheckFullVersion())
                return;

            List<string> groupList = new List<string>(objPenConfigurator.Configuration.lstGroups.Count);
            foreach (string group in objPenConfigurator.Configuration.lstGroups)
            {
                groupList.Add(group);
            }
            GroupSelectionDialog dlg = new GroupSelectionDialog(groupList);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                objPenConfigurator.Configuration.lstGroups.Clear();
                foreach (string group in groupList)
                {
                    objPenConfigurator.Configuration.lstGroups.Add(group);
                }
            }
            if (objPenConfigurator.Configuration.lstGroups.Count == 0)
            {
                chbFilterSmnNtfctnsByGr.Checked = false;
                this.btnEditGroup.Enabled = false;
            }
            this.SaveChanges();
        }

        /// <summary>
        /// OnClick btnTesting. Sends a test mail to the recipients.
        /// </summary>
        private void OnClick_btnTesting(object sender, EventArgs e)
        {
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)this.objFormView.ClientProxy.ChangeReporterConfigurator;
            string recepients = GetRecepients();

            string mailFrom = configurator.Configuration.Settings.SMTPSettings.FromAddress;
            string serverName = configurator.Configuration.Settings.SMTPSettings.ServerName;
            string portNumber = configurator.Configuration.Settings.SMTPSettings.Port.ToString();
            string userName = configurator.Configuration.Settings.SMTPSettings.UserName;
            string userPass = configurator.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;
            bool useSSL = configurator.Configuration.Settings.SMTPSettings.UseSSL;
            bool useSSLImplicit = configurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;
            VerifyMail.SmartMailVerify(recepients, serverName, portNumber, mailFrom
                , ResourceStrings.GetLocalizedText07()
                , userName, userPass, configurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked
                , useSSL, useSSLImplicit);
        }

        /// <summary>
        /// OnClick btnEditorAlterFromPen. Sends a test mail from the alternative address.
        /// </summary>
        private void OnClick_btnEditorAlterFromPen(object sender, EventArgs e)
        {
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)this.objFormView.ClientProxy.ChangeReporterConfigurator;
            string recepients = GetRecepients();

            string mailFrom = tbUsrMailFrom.Text;
            string serverName = configurator.Configuration.Settings.SMTPSettings.ServerName;
            string portNumber = configurator.Configuration.Settings.SMTPSettings.Port.ToString();
            string userName = configurator.Configuration.Settings.SMTPSettings.UserName;
            string userPass = configurator.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;
            bool useSSL = configurator.Configuration.Settings.SMTPSettings.UseSSL;
            bool useSSLImplicit = configurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;
            VerifyMail.SmartMailVerify(recepients, serverName, portNumber, mailFrom
                , ResourceStrings.GetLocalizedText07()
                , userName, userPass, configurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked
                , useSSL, useSSLImplicit);
        }

        /// <summary>
        /// Disables the controls of the features of the full version.
        /// </summary>
        private void DisableCommercialControls()
        {
            _bCommercialControlsDisabled = true;
            objPenConfigurator.Configuration.bCommercialControlsEnabled = false;
            cbSettForReplicObjs.Enabled = false;
            btnEditReplicObjs.Enabled = false;
            chbFilterSmnNtfctnsByGr.Enabled = false;
            btnEditGroup.Enabled = false;
            btnEditTemplateExpDay.Enabled = false;
            btnEditFirstInterval.Enabled = false;
            btnEditSecondInterval.Enabled = false;
            btnEditThirdInterval.Enabled = false;
        }
        #endregion

        /// <summary>
        /// Sets the template paths of the managed object and creates missing template files.
        /// </summary>
        private void InitializeTemplates()
        {
            string objName = objPenConfigurator.Configuration.bIsOU
                ? Shared_Methods.ConvertNormalToEncodedManObjName(objPenConfigurator.Configuration.lstOUs[0].ToString())
                : objFormView.ClientProxy.ManagedObjectName;
            string path = HelperFunc.GetPath(StringDecoder.DecodeString(-2137957623));
            path = Path.Combine(path, StringDecoder.DecodeString(-2137957514));
            path = Path.Combine(path, objName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            objPenConfigurator.Configuration.AdminReportTemplate = Path.Combine(path, StringDecoder.DecodeString(-2137957562));
            objPenConfigurator.Configuration.UserReportTemplates[0] = Path.Combine(path, StringDecoder.DecodeString(-2137957722));
            objPenConfigurator.Configuration.UserReportTemplates[1] = Path.Combine(path, StringDecoder.DecodeString(-2137957754));
            objPenConfigurator.Configuration.UserReportTemplates[2] = Path.Combine(path, StringDecoder.DecodeString(-2137957658));
            objPenConfigurator.Configuration.UserReportTemplates[3] = Path.Combine(path, StringDecoder.DecodeString(-2137957690));
            if (!File.Exists(objPenConfigurator.Configuration.AdminReportTemplate))
                File.WriteAllText(objPenConfigurator.Configuration.AdminReportTemplate, ResourceStrings.GetDefaultTemplateText());
            for (int i = 0; i < 4; i++)
            {
                if (!File.Exists(objPenConfigurator.Configuration.UserReportTemplates[i]))
                    File.WriteAllText(objPenConfigurator.Configuration.UserReportTemplates[i], ResourceStrings.GetLocalizedText20());
            }

            objPenConfigurator.Configuration.UserSMSReportTemplates[0] = Path.Combine(path, StringDecoder.DecodeString(-2137957850));
            objPenConfigurator.Configuration.UserSMSReportTemplates[1] = Path.Combine(path, StringDecoder.DecodeString(-2137957885));
            objPenConfigurator.Configuration.UserSMSReportTemplates[2] = Path.Combine(path, StringDecoder.DecodeString(-2137957792));
            objPenConfigurator.Configuration.UserSMSReportTemplates[3] = Path.Combine(path, StringDecoder.DecodeString(-2137957811));
            for (int i = 0; i < 4; i++)
            {
                if (!File.Exists(objPenConfigurator.Configuration.UserSMSReportTemplates[i]))
                    File.WriteAllText(objPenConfigurator.Configuration.UserSMSReportTemplates[i], ResourceStrings.GetLocalizedText12());
            }

            objPenConfigurator.Configuration.ManagerReportTemplate = Path.Combine(path, StringDecoder.DecodeString(-2137957974));
            if (!File.Exists(objPenConfigurator.Configuration.ManagerReportTemplate))
                File.WriteAllText(objPenConfigurator.Configuration.ManagerReportTemplate, ResourceStrings.GetLocalizedText05());

            objPenConfigurator.Configuration.AccountExpTemplate = Path.Combine(path, StringDecoder.DecodeString(-2137958008));
            if (!File.Exists(objPenConfigurator.Configuration.AccountExpTemplate))
                File.WriteAllText(objPenConfigurator.Configuration.AccountExpTemplate, ResourceStrings.GetLocalizedText01());
        }

        /// <summary>
        /// OnChanged event chbSendSMS
        /// </summary>
        private void OnChanged_chbSendSMS(object sender, EventArgs e)
        {
            btnEditTemplateSMS.Enabled = chbSendSMS.Checked;
            objPenConfigurator.Configuration.SendSms = chbSendSMS.Checked;
            if (this.bFirstInit)
                return;
            this.SaveChanges();
        }

        /// <summary>
        /// Editor of the SMS notification templates
        /// </summary>
        private void OnClick_btnEditerSMS(object sender, EventArgs e)
        {
            CTaskInfo taskInfo = GetTaskInfo();
            taskInfo.SendSms = true;
            taskInfo.BNotifyUser = false;
            CustomizeTextTemplatesForUserNotificationsForm dlg = new CustomizeTextTemplatesForUserNotificationsForm(taskInfo, _bIsEEVersionOnSerialKey);
            PENLib.Program.MbFullVersion = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    objPenConfigurator.Configuration.nSMSDayExpPeriodNotify[0] = int.Parse(dlg.ebExpDayIntervalOwners.Text);
                    objPenConfigurator.Configuration.nSMSDayExpPeriodNotify[1] = int.Parse(dlg.cntbFirstInterval.Text);
                    objPenConfigurator.Configuration.nSMSDayExpPeriodNotify[2] = int.Parse(dlg.cntbSecondInterval.Text);
                    objPenConfigurator.Configuration.nSMSDayExpPeriodNotify[3] = int.Parse(dlg.cntbThirdInterval.Text);
                    objPenConfigurator.Configuration.bSMSSingleUsrExp = dlg.rBtnOneNotify.Checked;
                    objPenConfigurator.Configuration.strPropertyForEmailAdress = dlg.tbPropertyName.Text;
                    objPenConfigurator.Configuration.strProvider = dlg.tbProviderName.Text;
                }
                catch (Exception)
                {
                }
                this.SaveChanges();
            }
        }

        /// <summary>
        /// Builds the task information for the template editors.
        /// </summary>
        private CTaskInfo GetTaskInfo()
        {
            CTaskInfo taskInfo = CTaskInfo.GetDefault();
            if (objClientProxy == null)
                objClientProxy = objFormView.ClientProxy;
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)objClientProxy.ChangeReporterConfigurator;
            taskInfo.BIgnoreUsersWithoutEmails = false;
            taskInfo.BFilterByAccountName = taskInfo.BFilterByOU = taskInfo.BIgnoreExpiredUsers = taskInfo.BIgnoreNextLogonChangePwdUsers = taskInfo.BIgnorePwdNeveExpUsers = false;
            taskInfo.SmtpAuth = configurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            taskInfo.NManMaxPwdAge = null;
            taskInfo.SmtpPort = configurator.Configuration.Settings.SMTPSettings.Port;
            taskInfo.StrDomainName = Shared_Methods.ConvertEncodedManObjNameToNormal(objPenConfigurator.Configuration.DomainName);
            taskInfo.SmtpUserName = configurator.Configuration.Settings.SMTPSettings.UserName;
            taskInfo.SmtpPass = configurator.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;
            taskInfo.SmtpServer = configurator.Configuration.Settings.SMTPSettings.ServerName;
            taskInfo.SmtpUserFrom = configurator.Configuration.Settings.SMTPSettings.FromAddress;
            taskInfo.BNotifyUser = true;
            taskInfo.SmtpUseSSL = configurator.Configuration.Settings.SMTPSettings.UseSSL;
            taskInfo.UseSSLImplicit = configurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;
            taskInfo.Credentials = objPenConfigurator.Configuration.credsCredentials;
            taskInfo.NDayExpPeriodNotify = arrNotifDayOrder();
            taskInfo.UserSmsReportTemplates = objPenConfigurator.Configuration.UserSMSReportTemplates;
            taskInfo.UserReportTemplates = objPenConfigurator.Configuration.UserReportTemplates;
            taskInfo.StrProvider = objPenConfigurator.Configuration.strProvider;
            taskInfo.StrPropertyForEmailAdress = objPenConfigurator.Configuration.strPropertyForEmailAdress;
            taskInfo.BSmsSingleUsrExp = objPenConfigurator.Configuration.bSMSSingleUsrExp;
            objPenConfigurator.Configuration.nSMSDayExpPeriodNotify.CopyTo(taskInfo.NSmsDayExpPeriodNotify, 0);
            return taskInfo;
        }

        /// <summary>
        /// OnChanged event chbSendUsrCCToManager
        /// </summary>
        private void chbNotifyManagers_CheckedChanged(object sender, EventArgs e)
        {
            btnEditMngrTemp.Enabled = chbSendUsrCCToManager.Checked;
            objPenConfigurator.Configuration.bNotifyManagers = chbSendUsrCCToManager.Checked;
            this.SaveChanges();
        }

        /// <summary>
        /// LostFocus event ebDayOfAccExpNotify
        /// </summary>
        private void cntbDayOfAccExpNotify_LostFocus(object sender, EventArgs e)
        {
            if (this.bFirstInit)
                return;
            int nAccDays;
            if (!int.TryParse(ebDayOfAccExpNotify.Text, out nAccDays))
                return;
            objPenConfigurator.Configuration.nDayAccountExpPeriod = nAccDays;
            this.SaveChanges();
        }

        /// <summary>
        /// OnChanged event chbSingleAccountExpiration
        /// </summary>
        private void chbSingleAccountExpiration_CheckedChanged(object sender, EventArgs e)
        {
            EnableAccountExpirationControls(chbSingleAccountExpiration.Checked);
            objPenConfigurator.Configuration.BSingleAccountExp = chbSingleAccountExpiration.Checked;
            this.SaveChanges();
        }

        /// <summary>
        /// Enables or disables the account expiration controls.
        /// </summary>
        private void EnableAccountExpirationControls(bool Enable)
        {
            ebDayOfAccExpNotify.Enabled = Enable;
            btnEditorAccountExpT.Enabled = Enable;
            lbDayAccountNotification.Enabled = Enable;
        }

        /// <summary>
        /// OnChanged event chbUsr
        /// </summary>
        private void chbUsrSendFrom_CheckedChanged(object sender, EventArgs e)
        {
            tbUsrMailFrom.Enabled = chbUsr.Checked;
            btnEditorAlterFromPen.Enabled = chbUsr.Checked;
            objPenConfigurator.Configuration.BUseAlterFromAddress = chbUsr.Checked;
            objPenConfigurator.Configuration.StrAlterFrom = tbUsrMailFrom.Text;
            this.SaveChanges();
        }

        private void tbUsrMailFrom_TextChanged(object sender, EventArgs e)
        {
            if (AD_Utils.IsValidEmail(tbUsrMailFrom.Text))
            {
                objPenConfigurator.Configuration.StrAlterFrom = tbUsrMailFrom.Text;
                if (!this.bFirstInit)
                    this.SaveChanges();
            }
        }

        /// <summary>
        /// OnChanged event cbAccounts
        /// </summary>
        private void cbAccounts_CheckedChanged(object sender, EventArgs e)
        {
            objPenConfigurator.Configuration.DomainName = GetDomainName(objFormView.ClientProxy);
            objPenConfigurator.Configuration.BNotifyManagersOnlyAboutAccounts = cbAccounts.Checked;
        }

        /// <summary>
        /// OnChanged event chbUseCSV
        /// </summary>
        private void OnChanged_chbUseCSV(object sender, EventArgs e)
        {
            objPenConfigurator.Configuration.IsUseCSV = chbUseCSV.Checked;
            this.SaveChanges();
        }

        /// <summary>
        /// Opens the provider setup dialog.
        /// </summary>
        private void OnClick_btnProviderSetup(object sender, EventArgs e)
        {
            if (objClientProxy == null)
                objClientProxy = objFormView.ClientProxy;
            PenConfigurationForm dlg = new PenConfigurationForm(objClientProxy, objPenConfigurator, pbLogo);
            dlg.ShowDialog();
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Returns current domain name from container name
        /// </summary>
        private string GetDomainName(IChangeReporterProviderClientProxy objClient)
        {
            ProviderReference provRef = (ProviderReference)objClient;
            ManagedObject mo = (ManagedObject)provRef.ManagedObject;
            return GetDomainFromMnObjName(mo);
        }

        string GetDomainFromMnObjName(ManagedObject MnObj)
        {
            if (MnObj.TypeName.ToLower() == StringDecoder.DecodeString(-2137957488))
            {
                string strFullName = MnObj.DisplayName;
                string[] arrAllElements = strFullName.Split('/');
                string strDomainRoot = arrAllElements[0];
                return strDomainRoot;
            }
            else
                return MnObj.Name;
        }

        /// <summary>
        /// Dispose of this instance.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbLogo = new PictureBox();
            this.hdrLabel = new Label();
            this.Title = new Label();
            this.labelInfo = new Label();
            this.chbEnProv = new CheckBox();
            this.chbNotifyAdmins = new CheckBox();
            this.lbAdmNotificationPeriod = new Label();
            this.lbAdmNotificationDays = new Label();
            this.btnEditThirdInterval = new Button();
            this.lbDaysThirdInterval = new Label();
            this.lbThirdInterval = new Label();
            this.btnEditSecondInterval = new Button();
            this.lbDaysSecondInterval = new Label();
            this.lbSecondInterval = new Label();
            this.btnEditFirstInterval = new Button();
            this.rbPeriodicUsrOrAcntExp = new RadioButton();
            this.lbDaysFirstInterval = new Label();
            this.rbSingleUsrExp = new RadioButton();
            this.btnEditTemplateExpDay = new Button();
            this.btnEditReplicObjs = new Button();
            this.cbSettForReplicObjs = new CheckBox();
            this.lbFirstInterval = new Label();
            this.ebRecepients = new TextBox();
            this.chbNotifyUsers = new CheckBox();
            this.ebFirstInterval = new TextBox();
            this.tbAdmNotificationDays = new TextBox();
            this.cntbFirstInterval = new TextBox();
            this.cntbSecondInterval = new TextBox();
            this.cntbThirdInterval = new TextBox();
            this.lbProviderSetup = new Label();
            this.btnProviderSetup = new Button();
            this.lbLicense = new LinkLabel();
            this.btnTesting = new Button();
            this.btnEditGroup = new Button();
            this.chbFilterSmnNtfctnsByGr = new CheckBox();
            this.lbRecipientsHint = new Label();
            this.labelSeparatorUsr = new Label();
            this.btnEditTemplateSMS = new Button();
            this.chbSendSMS = new CheckBox();
            this.chbUsr = new CheckBox();
            this.tbUsrMailFrom = new TextBox();
            this.btnEditorAlterFromPen = new Button();
            this.labelSeparatorFilters = new Label();
            this.chbSendUsrCCToManager = new CheckBox();
            this.btnEditMngrTemp = new Button();
            this.ebDayOfAccExpNotify = new TextBox();
            this.btnEditorAccountExpT = new Button();
            this.lbDayAccountNotification = new Label();
            this.chbSingleAccountExpiration = new CheckBox();
            this.cbAccounts = new CheckBox();
            this.chbUseCSV = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Image = (System.Drawing.Image)ResourceStrings.GetBitmap03();
            this.pbLogo.Location = new System.Drawing.Point(33, 27);
            this.pbLogo.Margin = new Padding(2);
            this.pbLogo.Name = StringDecoder.DecodeString(-2137957889);
            this.pbLogo.Size = new System.Drawing.Size(24, 26);
            this.pbLogo.TabIndex = 1;
            this.pbLogo.TabStop = false;
            // 
            // hdrLabel
            // 
            this.hdrLabel.BorderStyle = BorderStyle.Fixed3D;
            this.hdrLabel.Location = new System.Drawing.Point(159, 44);
            this.hdrLabel.Name = StringDecoder.DecodeString(-2137957450);
            this.hdrLabel.Size = new System.Drawing.Size(669, 2);
            this.hdrLabel.TabIndex = 1;
            this.hdrLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Title
            // 
            this.Title.AutoSize = true;
            this.Title.Font = new System.Drawing.Font(StringDecoder.DecodeString(-2137957939), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Title.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(143)))));
            this.Title.Location = new System.Drawing.Point(87, 33);
            this.Title.Margin = new Padding(2, 0, 2, 0);
            this.Title.Name = StringDecoder.DecodeString(-2137957469);
            this.Title.Size = new System.Drawing.Size(207, 21);
            this.Title.TabIndex = 0;
            this.Title.Text = StringDecoder.DecodeString(-2137957623);
            // 
            // labelInfo
            // 
            this.labelInfo.Font = new System.Drawing.Font(StringDecoder.DecodeString(-2137957939), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelInfo.ForeColor = System.Drawing.SystemColors.InfoText;
            this.labelInfo.Location = new System.Drawing.Point(103, 62);
            this.labelInfo.Margin = new Padding(2, 0, 2, 0);
            this.labelInfo.Name = StringDecoder.DecodeString(-2137957922);
            this.labelInfo.Size = new System.Drawing.Size(706, 54);
            this.labelInfo.TabIndex = 2;
            this.labelInfo.Text = StringDecoder.DecodeString(-2137958111);
            // 
            // chbEnProv
            // 
            this.chbEnProv.AutoSize = true;
            this.chbEnProv.Font = new System.Drawing.Font(StringDecoder.DecodeString(-2137957939), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chbEnProv.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chbEnProv.Location = new System.Drawing.Point(91, 120);
            this.chbEnProv.Margin = new Padding(2);
            this.chbEnProv.Name = StringDecoder.DecodeString(-2137958081);
            this.chbEnProv.Size = new System.Drawing.Size(212, 19);
            this.chbEnProv.TabIndex = 3;
            this.chbEnProv.Text = StringDecoder.DecodeString(-2137958130);
            this.chbEnProv.UseVisualStyleBackColor = true;
            this.chbEnProv.CheckedChanged += new System.EventHandler(this.OnChanged_chbEnProv);
            // 
            // chbNotifyAdmins
            // 
            this.chbNotifyAdmins.AutoSize = true;
            this.chbNotifyAdmins.BackColor = System.Drawing.Color.White;
            this.chbNotifyAdmins.Enabled = false;
            this.chbNotifyAdmins.ForeColor = System.Drawing.Color.Black;
            this.chbNotifyAdmins.Location = new System.Drawing.Point(121, 164);
            this.chbNotifyAdmins.Margin = new Padding(2);
            this.chbNotifyAdmins.Name = StringDecoder.DecodeString(-2137958028);
            this.chbNotifyAdmins.Size = new System.Drawing.Size(163, 17);
            this.chbNotifyAdmins.TabIndex = 5;
            this.chbNotifyAdmins.Text = StringDecoder.DecodeString(-2137958080);
            this.chbNotifyAdmins.UseVisualStyleBackColor = false;
            this.chbNotifyAdmins.CheckedChanged += new System.EventHandler(this.chbNotifyAdmins_CheckedChanged);
            // 
            // lbAdmNotificationPeriod
            // 
            this.lbAdmNotificationPeriod.AutoSize = true;
            this.lbAdmNotificationPeriod.Enabled = false;
            this.lbAdmNotificationPeriod.Location = new System.Drawing.Point(164, 256);
            this.lbAdmNotificationPeriod.Name = StringDecoder.DecodeString(-2137958229);
            this.lbAdmNotificationPeriod.Size = new System.Drawing.Size(242, 13);
            this.lbAdmNotificationPeriod.TabIndex = 12;
            this.lbAdmNotificationPeriod.Text = StringDecoder.DecodeString(-2137958211);
            // 
            // lbAdmNotificationDays
            // 
            this.lbAdmNotificationDays.AutoSize = true;
            this.lbAdmNotificationDays.Enabled = false;
            this.lbAdmNotificationDays.Location = new System.Drawing.Point(464, 256);
            this.lbAdmNotificationDays.Name = StringDecoder.DecodeString(-2137958155);
            this.lbAdmNotificationDays.Size = new System.Drawing.Size(62, 13);
            this.lbAdmNotificationDays.TabIndex = 14;
            this.lbAdmNotificationDays.Text = StringDecoder.DecodeString(-2137958201);
            // 
            // btnEditThirdInterval
            // 
            this.btnEditThirdInterval.Enabled = false;
            this.btnEditThirdInterval.Location = new System.Drawing.Point(590, 439);
            this.btnEditThirdInterval.Name = StringDecoder.DecodeString(-2137958188);
            this.btnEditThirdInterval.Size = new System.Drawing.Size(75, 23);
            this.btnEditThirdInterval.TabIndex = 36;
            this.btnEditThirdInterval.Text = StringDecoder.DecodeString(-2137958355);
            this.btnEditThirdInterval.UseVisualStyleBackColor = true;
            this.btnEditThirdInterval.Click += new System.EventHandler(this.OnClick_btnEditThirdInterval);
            // 
            // lbDaysThirdInterval
            // 
            this.lbDaysThirdInterval.AutoSize = true;
            this.lbDaysThirdInterval.Enabled = false;
            this.lbDaysThirdInterval.Location = new System.Drawing.Point(464, 444);
            this.lbDaysThirdInterval.Name = StringDecoder.DecodeString(-2137958343);
            this.lbDaysThirdInterval.Size = new System.Drawing.Size(29, 13);
            this.lbDaysThirdInterval.TabIndex = 35;
            this.lbDaysThirdInterval.Text = StringDecoder.DecodeString(-2137958389);
            // 
            // lbThirdInterval
            // 
            this.lbThirdInterval.AutoSize = true;
            this.lbThirdInterval.Enabled = false;
            this.lbThirdInterval.Location = new System.Drawing.Point(164, 444);
            this.lbThirdInterval.Name = StringDecoder.DecodeString(-2137958384);
            this.lbThirdInterval.Size = new System.Drawing.Size(199, 13);
            this.lbThirdInterval.TabIndex = 33;
            this.lbThirdInterval.Text = StringDecoder.DecodeString(-2137958302);
            // 
            // btnEditSecondInterval
            // 
            this.btnEditSecondInterval.Enabled = false;
            this.btnEditSecondInterval.Location = new System.Drawing.Point(590, 410);
            this.btnEditSecondInterval.Name = StringDecoder.DecodeString(-2137958318);
            this.btnEditSecondInterval.Size = new System.Drawing.Size(75, 23);
            this.btnEditSecondInterval.TabIndex = 32;
            this.btnEditSecondInterval.Text = StringDecoder.DecodeString(-2137958355);
            this.btnEditSecondInterval.UseVisualStyleBackColor = true;
            this.btnEditSecondInterval.Click += new System.EventHandler(this.OnClick_btnEditSecondInterval);
            // 
            // lbDaysSecondInterval
            // 
            this.lbDaysSecondInterval.AutoSize = true;
            this.lbDaysSecondInterval.Enabled = false;
            this.lbDaysSecondInterval.Location = new System.Drawing.Point(464, 415);
            this.lbDaysSecondInterval.Name = StringDecoder.DecodeString(-2137956438);
            this.lbDaysSecondInterval.Size = new System.Drawing.Size(29, 13);
            this.lbDaysSecondInterval.TabIndex = 31;
            this.lbDaysSecondInterval.Text = StringDecoder.DecodeString(-2137958389);
            // 
            // lbSecondInterval
            // 
            this.lbSecondInterval.AutoSize = true;
            this.lbSecondInterval.Enabled = false;
            this.lbSecondInterval.Location = new System.Drawing.Point(164, 415);
            this.lbSecondInterval.Name = StringDecoder.DecodeString(-2137956420);
            this.lbSecondInterval.Size = new System.Drawing.Size(216, 13);
            this.lbSecondInterval.TabIndex = 29;
            this.lbSecondInterval.Text = StringDecoder.DecodeString(-2137956465);
            // 
            // btnEditFirstInterval
            // 
            this.btnEditFirstInterval.Enabled = false;
            this.btnEditFirstInterval.Location = new System.Drawing.Point(590, 380);
            this.btnEditFirstInterval.Name = StringDecoder.DecodeString(-2137956355);
            this.btnEditFirstInterval.Size = new System.Drawing.Size(75, 23);
            this.btnEditFirstInterval.TabIndex = 28;
            this.btnEditFirstInterval.Text = StringDecoder.DecodeString(-2137958355);
            this.btnEditFirstInterval.UseVisualStyleBackColor = true;
            this.btnEditFirstInterval.Click += new System.EventHandler(this.OnClick_btnEditFirstInterval);
            // 
            // rbPeriodicUsrOrAcntExp
            // 
            this.rbPeriodicUsrOrAcntExp.AutoSize = true;
            this.rbPeriodicUsrOrAcntExp.Enabled = false;
            this.rbPeriodicUsrOrAcntExp.Location = new System.Drawing.Point(149, 383);
            this.rbPeriodicUsrOrAcntExp.Name = StringDecoder.DecodeString(-2137956394);
            this.rbPeriodicUsrOrAcntExp.Size = new System.Drawing.Size(216, 17);
            this.rbPeriodicUsrOrAcntExp.TabIndex = 25;
            this.rbPeriodicUsrOrAcntExp.Text = StringDecoder.DecodeString(-2137956576);
            this.rbPeriodicUsrOrAcntExp.UseVisualStyleBackColor = true;
            this.rbPeriodicUsrOrAcntExp.CheckedChanged += new System.EventHandler(this.OnChanged_rbPeriodicUsrOrAcntExp);
            // 
            // lbDaysFirstInterval
            // 
            this.lbDaysFirstInterval.AutoSize = true;
            this.lbDaysFirstInterval.Enabled = false;
            this.lbDaysFirstInterval.Location = new System.Drawing.Point(464, 385);
            this.lbDaysFirstInterval.Name = StringDecoder.DecodeString(-2137956578);
            this.lbDaysFirstInterval.Size = new System.Drawing.Size(29, 13);
            this.lbDaysFirstInterval.TabIndex = 27;
            this.lbDaysFirstInterval.Text = StringDecoder.DecodeString(-2137958389);
            // 
            // rbSingleUsrExp
            // 
            this.rbSingleUsrExp.AutoSize = true;
            this.rbSingleUsrExp.Checked = true;
            this.rbSingleUsrExp.Enabled = false;
            this.rbSingleUsrExp.Location = new System.Drawing.Point(149, 354);
            this.rbSingleUsrExp.Name = StringDecoder.DecodeString(-2137956511);
            this.rbSingleUsrExp.Size = new System.Drawing.Size(201, 17);
            this.rbSingleUsrExp.TabIndex = 21;
            this.rbSingleUsrExp.TabStop = true;
            this.rbSingleUsrExp.Text = StringDecoder.DecodeString(-2137956483);
            this.rbSingleUsrExp.UseVisualStyleBackColor = true;
            this.rbSingleUsrExp.CheckedChanged += new System.EventHandler(this.OnChanged_rbSingleUsrExp);
            // 
            // btnEditTemplateExpDay
            // 
            this.btnEditTemplateExpDay.Enabled = false;
            this.btnEditTemplateExpDay.Location = new System.Drawing.Point(590, 351);
            this.btnEditTemplateExpDay.Name = StringDecoder.DecodeString(-2137956690);
            this.btnEditTemplateExpDay.Size = new System.Drawing.Size(75, 23);
            this.btnEditTemplateExpDay.TabIndex = 24;
            this.btnEditTemplateExpDay.Text = StringDecoder.DecodeString(-2137958355);
            this.btnEditTemplateExpDay.UseVisualStyleBackColor = true;
            this.btnEditTemplateExpDay.Click += new System.EventHandler(this.OnClick_btnEditTemplateExpDay);
            // 
            // btnEditReplicObjs
            // 
            this.btnEditReplicObjs.Enabled = false;
            this.btnEditReplicObjs.Location = new System.Drawing.Point(563, 544);
            this.btnEditReplicObjs.Name = StringDecoder.DecodeString(-2137956680);
            this.btnEditReplicObjs.Size = new System.Drawing.Size(102, 23);
            this.btnEditReplicObjs.TabIndex = 45;
            this.btnEditReplicObjs.Text = StringDecoder.DecodeString(-2137956724);
            this.btnEditReplicObjs.UseVisualStyleBackColor = true;
            this.btnEditReplicObjs.Click += new System.EventHandler(this.OnClick_btnEditReplicObjs);
            // 
            // cbSettForReplicObjs
            // 
            this.cbSettForReplicObjs.AutoSize = true;
            this.cbSettForReplicObjs.Enabled = false;
            this.cbSettForReplicObjs.Location = new System.Drawing.Point(121, 548);
            this.cbSettForReplicObjs.Name = StringDecoder.DecodeString(-2137956633);
            this.cbSettForReplicObjs.Size = new System.Drawing.Size(185, 17);
            this.cbSettForReplicObjs.TabIndex = 44;
            this.cbSettForReplicObjs.Text = StringDecoder.DecodeString(-2137956629);
            this.cbSettForReplicObjs.UseVisualStyleBackColor = true;
            this.cbSettForReplicObjs.CheckedChanged += new System.EventHandler(this.chbSelectProv_Changed);
            // 
            // lbFirstInterval
            // 
            this.lbFirstInterval.AutoSize = true;
            this.lbFirstInterval.Enabled = false;
            this.lbFirstInterval.Location = new System.Drawing.Point(464, 356);
            this.lbFirstInterval.Name = StringDecoder.DecodeString(-2137956641);
            this.lbFirstInterval.Size = new System.Drawing.Size(62, 13);
            this.lbFirstInterval.TabIndex = 23;
            this.lbFirstInterval.Text = StringDecoder.DecodeString(-2137958201);
            // 
            // ebRecepients
            // 
            this.ebRecepients.Enabled = false;
            this.ebRecepients.Location = new System.Drawing.Point(283, 162);
            this.ebRecepients.Name = StringDecoder.DecodeString(-2137956831);
            this.ebRecepients.Size = new System.Drawing.Size(302, 20);
            this.ebRecepients.TabIndex = 6;
            this.ebRecepients.LostFocus += new System.EventHandler(this.recepients_LostFocus);
            // 
            // chbNotifyUsers
            // 
            this.chbNotifyUsers.AutoSize = true;
            this.chbNotifyUsers.Enabled = false;
            this.chbNotifyUsers.Location = new System.Drawing.Point(121, 335);
            this.chbNotifyUsers.Name = StringDecoder.DecodeString(-2137956801);
            this.chbNotifyUsers.Size = new System.Drawing.Size(84, 17);
            this.chbNotifyUsers.TabIndex = 19;
            this.chbNotifyUsers.Text = StringDecoder.DecodeString(-2137956844);
            this.chbNotifyUsers.UseVisualStyleBackColor = true;
            this.chbNotifyUsers.CheckedChanged += new System.EventHandler(this.OnChanged_chbNotifyUsers);
            // 
            // ebFirstInterval
            // 
            this.ebFirstInterval.Enabled = false;
            this.ebFirstInterval.Location = new System.Drawing.Point(415, 353);
            this.ebFirstInterval.Margin = new Padding(2);
            this.ebFirstInterval.Name = StringDecoder.DecodeString(-2137956753);
            this.ebFirstInterval.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ebFirstInterval.Size = new System.Drawing.Size(44, 20);
            this.ebFirstInterval.TabIndex = 22;
            this.ebFirstInterval.Text = StringDecoder.DecodeString(-2137956798);
            this.ebFirstInterval.LostFocus += new System.EventHandler(this.ebFirstInterval_LostFocus);
            // 
            // tbAdmNotificationDays
            // 
            this.tbAdmNotificationDays.Enabled = false;
            this.tbAdmNotificationDays.Location = new System.Drawing.Point(415, 253);
            this.tbAdmNotificationDays.Margin = new Padding(2);
            this.tbAdmNotificationDays.Name = StringDecoder.DecodeString(-2137956791);
            this.tbAdmNotificationDays.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tbAdmNotificationDays.Size = new System.Drawing.Size(44, 20);
            this.tbAdmNotificationDays.TabIndex = 13;
            this.tbAdmNotificationDays.LostFocus += new System.EventHandler(this.tbAdmNotificationDays_LostFocus);
            // 
            // cntbFirstInterval
            // 
            this.cntbFirstInterval.Enabled = false;
            this.cntbFirstInterval.Location = new System.Drawing.Point(415, 382);
            this.cntbFirstInterval.Margin = new Padding(2);
            this.cntbFirstInterval.Name = StringDecoder.DecodeString(-2137956948);
            this.cntbFirstInterval.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cntbFirstInterval.Size = new System.Drawing.Size(44, 20);
            this.cntbFirstInterval.TabIndex = 26;
            this.cntbFirstInterval.Text = StringDecoder.DecodeString(-2137956798);
            this.cntbFirstInterval.LostFocus += new System.EventHandler(this.cntbFirstInterval_LostFocus);
            // 
            // cntbSecondInterval
            // 
            this.cntbSecondInterval.Enabled = false;
            this.cntbSecondInterval.Location = new System.Drawing.Point(415, 412);
            this.cntbSecondInterval.Margin = new Padding(2);
            this.cntbSecondInterval.Name = StringDecoder.DecodeString(-2137956988);
            this.cntbSecondInterval.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cntbSecondInterval.Size = new System.Drawing.Size(44, 20);
            this.cntbSecondInterval.TabIndex = 30;
            this.cntbSecondInterval.Text = StringDecoder.DecodeString(-2137956965);
            this.cntbSecondInterval.LostFocus += new System.EventHandler(this.cntbSecondInterval_LostFocus);
            // 
            // cntbThirdInterval
            // 
            this.cntbThirdInterval.Enabled = false;
            this.cntbThirdInterval.Location = new System.Drawing.Point(415, 441);
            this.cntbThirdInterval.Margin = new Padding(2);
            this.cntbThirdInterval.Name = StringDecoder.DecodeString(-2137956893);
            this.cntbThirdInterval.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cntbThirdInterval.Size = new System.Drawing.Size(44, 20);
            this.cntbThirdInterval.TabIndex = 34;
            this.cntbThirdInterval.Text = StringDecoder.DecodeString(-2137956869);
            this.cntbThirdInterval.TextChanged += new System.EventHandler(this.OnValChanged_cntbThirdInterval);
            this.cntbThirdInterval.LostFocus += new System.EventHandler(this.OnChanged_cntbThirdInterval);
            // 
            // lbProviderSetup
            // 
            this.lbProviderSetup.AutoSize = true;
            this.lbProviderSetup.Enabled = false;
            this.lbProviderSetup.Location = new System.Drawing.Point(118, 607);
            this.lbProviderSetup.Name = StringDecoder.DecodeString(-2137956925);
            this.lbProviderSetup.Size = new System.Drawing.Size(98, 13);
            this.lbProviderSetup.TabIndex = 48;
            this.lbProviderSetup.Text = StringDecoder.DecodeString(-2137956906);
            // 
            // btnProviderSetup
            // 
            this.btnProviderSetup.Enabled = false;
            this.btnProviderSetup.Location = new System.Drawing.Point(563, 602);
            this.btnProviderSetup.Name = StringDecoder.DecodeString(-2137957075);
            this.btnProviderSetup.Size = new System.Drawing.Size(102, 23);
            this.btnProviderSetup.TabIndex = 49;
            this.btnProviderSetup.Text = StringDecoder.DecodeString(-2137957061);
            this.btnProviderSetup.UseVisualStyleBackColor = true;
            this.btnProviderSetup.Click += new System.EventHandler(this.OnClick_btnProviderSetup);
            // 
            // lbLicense
            // 
            this.lbLicense.Font = new System.Drawing.Font(StringDecoder.DecodeString(-2137957939), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbLicense.ForeColor = System.Drawing.Color.Black;
            this.lbLicense.LinkArea = new LinkArea(40, 10);
            this.lbLicense.Location = new System.Drawing.Point(91, 142);
            this.lbLicense.Margin = new Padding(0);
            this.lbLicense.Name = StringDecoder.DecodeString(-2137957104);
            this.lbLicense.Size = new System.Drawing.Size(737, 49);
            this.lbLicense.TabIndex = 4;
            this.lbLicense.TabStop = true;
            this.lbLicense.Text = StringDecoder.DecodeString(-2137957009);
            this.lbLicense.UseCompatibleTextRendering = true;
            this.lbLicense.Visible = false;
            this.lbLicense.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLinkClicked_lbLicense);
            // 
            // btnTesting
            // 
            this.btnTesting.Location = new System.Drawing.Point(590, 160);
            this.btnTesting.Margin = new Padding(2);
            this.btnTesting.Name = StringDecoder.DecodeString(-2137957225);
            this.btnTesting.Size = new System.Drawing.Size(75, 23);
            this.btnTesting.TabIndex = 7;
            this.btnTesting.Text = StringDecoder.DecodeString(-2137957145);
            this.btnTesting.UseVisualStyleBackColor = true;
            this.btnTesting.Click += new System.EventHandler(this.OnClick_btnTesting);
            // 
            // btnEditGroup
            // 
            this.btnEditGroup.Enabled = false;
            this.btnEditGroup.Location = new System.Drawing.Point(563, 573);
            this.btnEditGroup.Name = StringDecoder.DecodeString(-2137957142);
            this.btnEditGroup.Size = new System.Drawing.Size(102, 23);
            this.btnEditGroup.TabIndex = 47;
            this.btnEditGroup.Text = StringDecoder.DecodeString(-2137957121);
            this.btnEditGroup.UseVisualStyleBackColor = true;
            this.btnEditGroup.Click += new System.EventHandler(this.OnClick_btnEditGroup);
            // 
            // chbFilterSmnNtfctnsByGr
            // 
            this.chbFilterSmnNtfctnsByGr.AutoSize = true;
            this.chbFilterSmnNtfctnsByGr.Enabled = false;
            this.chbFilterSmnNtfctnsByGr.Location = new System.Drawing.Point(121, 577);
            this.chbFilterSmnNtfctnsByGr.Name = StringDecoder.DecodeString(-2137957161);
            this.chbFilterSmnNtfctnsByGr.Size = new System.Drawing.Size(125, 17);
            this.chbFilterSmnNtfctnsByGr.TabIndex = 46;
            this.chbFilterSmnNtfctnsByGr.Text = StringDecoder.DecodeString(-2137957156);
            this.chbFilterSmnNtfctnsByGr.UseVisualStyleBackColor = true;
            this.chbFilterSmnNtfctnsByGr.CheckedChanged += new System.EventHandler(this.chbFilterSmnNtfctnsByGr_Changed);
            // 
            // lbRecipientsHint
            // 
            this.lbRecipientsHint.AutoSize = true;
            this.lbRecipientsHint.Location = new System.Drawing.Point(313, 184);
            this.lbRecipientsHint.Name = StringDecoder.DecodeString(-2137957314);
            this.lbRecipientsHint.Size = new System.Drawing.Size(180, 13);
            this.lbRecipientsHint.TabIndex = 8;
            this.lbRecipientsHint.Text = StringDecoder.DecodeString(-2137957375);
            // 
            // labelSeparatorUsr
            // 
            this.labelSeparatorUsr.BorderStyle = BorderStyle.Fixed3D;
            this.labelSeparatorUsr.Location = new System.Drawing.Point(258, 343);
            this.labelSeparatorUsr.Name = StringDecoder.DecodeString(-2137957258);
            this.labelSeparatorUsr.Size = new System.Drawing.Size(407, 2);
            this.labelSeparatorUsr.TabIndex = 20;
            this.labelSeparatorUsr.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnEditTemplateSMS
            // 
            this.btnEditTemplateSMS.Location = new System.Drawing.Point(590, 496);
            this.btnEditTemplateSMS.Name = StringDecoder.DecodeString(-2137957255);
            this.btnEditTemplateSMS.Size = new System.Drawing.Size(75, 23);
            this.btnEditTemplateSMS.TabIndex = 42;
            this.btnEditTemplateSMS.Text = StringDecoder.DecodeString(-2137957293);
            this.btnEditTemplateSMS.UseVisualStyleBackColor = true;
            this.btnEditTemplateSMS.Click += new System.EventHandler(this.OnClick_btnEditerSMS);
            // 
            // chbSendSMS
            // 
            this.chbSendSMS.AutoSize = true;
            this.chbSendSMS.Location = new System.Drawing.Point(121, 500);
            this.chbSendSMS.Name = StringDecoder.DecodeString(-2137959520);
            this.chbSendSMS.Size = new System.Drawing.Size(168, 17);
            this.chbSendSMS.TabIndex = 41;
            this.chbSendSMS.Text = StringDecoder.DecodeString(-2137959504);
            this.chbSendSMS.UseVisualStyleBackColor = true;
            this.chbSendSMS.CheckedChanged += new System.EventHandler(this.OnChanged_chbSendSMS);
            // 
            // chbUsr
            // 
            this.chbUsr.AutoSize = true;
            this.chbUsr.Location = new System.Drawing.Point(121, 303);
            this.chbUsr.Name = StringDecoder.DecodeString(-2137959525);
            this.chbUsr.Size = new System.Drawing.Size(288, 17);
            this.chbUsr.TabIndex = 16;
            this.chbUsr.Text = StringDecoder.DecodeString(-2137959447);
            this.chbUsr.UseVisualStyleBackColor = true;
            this.chbUsr.CheckedChanged += new System.EventHandler(this.chbUsrSendFrom_CheckedChanged);
            // 
            // tbUsrMailFrom
            // 
            this.tbUsrMailFrom.Enabled = false;
            this.tbUsrMailFrom.Location = new System.Drawing.Point(415, 301);
            this.tbUsrMailFrom.Name = StringDecoder.DecodeString(-2137959640);
            this.tbUsrMailFrom.Size = new System.Drawing.Size(201, 20);
            this.tbUsrMailFrom.TabIndex = 17;
            this.tbUsrMailFrom.TextChanged += new System.EventHandler(this.tbUsrMailFrom_TextChanged);
            // 
            // btnEditorAlterFromPen
            // 
            this.btnEditorAlterFromPen.Enabled = false;
            this.btnEditorAlterFromPen.Location = new System.Drawing.Point(622, 299);
            this.btnEditorAlterFromPen.Name = StringDecoder.DecodeString(-2137959674);
            this.btnEditorAlterFromPen.Size = new System.Drawing.Size(43, 23);
            this.btnEditorAlterFromPen.TabIndex = 18;
            this.btnEditorAlterFromPen.Text = StringDecoder.DecodeString(-2137957145);
            this.btnEditorAlterFromPen.UseVisualStyleBackColor = true;
            this.btnEditorAlterFromPen.Click += new System.EventHandler(this.OnClick_btnEditorAlterFromPen);
            // 
            // labelSeparatorFilters
            // 
            this.labelSeparatorFilters.BorderStyle = BorderStyle.Fixed3D;
            this.labelSeparatorFilters.Location = new System.Drawing.Point(176, 531);
            this.labelSeparatorFilters.Name = StringDecoder.DecodeString(-2137959662);
            this.labelSeparatorFilters.Size = new System.Drawing.Size(489, 2);
            this.labelSeparatorFilters.TabIndex = 43;
            this.labelSeparatorFilters.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chbSendUsrCCToManager
            // 
            this.chbSendUsrCCToManager.AutoSize = true;
            this.chbSendUsrCCToManager.Location = new System.Drawing.Point(121, 228);
            this.chbSendUsrCCToManager.Name = StringDecoder.DecodeString(-2137959579);
            this.chbSendUsrCCToManager.Size = new System.Drawing.Size(173, 17);
            this.chbSendUsrCCToManager.TabIndex = 10;
            this.chbSendUsrCCToManager.Text = StringDecoder.DecodeString(-2137959554);
            this.chbSendUsrCCToManager.UseVisualStyleBackColor = true;
            this.chbSendUsrCCToManager.CheckedChanged += new System.EventHandler(this.chbNotifyManagers_CheckedChanged);
            // 
            // btnEditMngrTemp
            // 
            this.btnEditMngrTemp.Location = new System.Drawing.Point(590, 224);
            this.btnEditMngrTemp.Name = StringDecoder.DecodeString(-2137959749);
            this.btnEditMngrTemp.Size = new System.Drawing.Size(75, 23);
            this.btnEditMngrTemp.TabIndex = 11;
            this.btnEditMngrTemp.Text = StringDecoder.DecodeString(-2137957293);
            this.btnEditMngrTemp.UseVisualStyleBackColor = true;
            this.btnEditMngrTemp.Click += new System.EventHandler(this.OnClick_btnEditMngrTemp);
            // 
            // ebDayOfAccExpNotify
            // 
            this.ebDayOfAccExpNotify.Enabled = false;
            this.ebDayOfAccExpNotify.Location = new System.Drawing.Point(415, 470);
            this.ebDayOfAccExpNotify.Margin = new Padding(2);
            this.ebDayOfAccExpNotify.Name = StringDecoder.DecodeString(-2137959799);
            this.ebDayOfAccExpNotify.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ebDayOfAccExpNotify.Size = new System.Drawing.Size(44, 20);
            this.ebDayOfAccExpNotify.TabIndex = 38;
            this.ebDayOfAccExpNotify.Text = StringDecoder.DecodeString(-2137956798);
            this.ebDayOfAccExpNotify.LostFocus += new System.EventHandler(this.cntbDayOfAccExpNotify_LostFocus);
            // 
            // btnEditorAccountExpT
            // 
            this.btnEditorAccountExpT.Enabled = false;
            this.btnEditorAccountExpT.Location = new System.Drawing.Point(590, 468);
            this.btnEditorAccountExpT.Name = StringDecoder.DecodeString(-2137959710);
            this.btnEditorAccountExpT.Size = new System.Drawing.Size(75, 23);
            this.btnEditorAccountExpT.TabIndex = 40;
            this.btnEditorAccountExpT.Text = StringDecoder.DecodeString(-2137958355);
            this.btnEditorAccountExpT.UseVisualStyleBackColor = true;
            this.btnEditorAccountExpT.Click += new System.EventHandler(this.btnEditorAccountExpT_Click);
            // 
            // lbDayAccountNotification
            // 
            this.lbDayAccountNotification.AutoSize = true;
            this.lbDayAccountNotification.Enabled = false;
            this.lbDayAccountNotification.Location = new System.Drawing.Point(464, 473);
            this.lbDayAccountNotification.Name = StringDecoder.DecodeString(-2137959686);
            this.lbDayAccountNotification.Size = new System.Drawing.Size(62, 13);
            this.lbDayAccountNotification.TabIndex = 39;
            this.lbDayAccountNotification.Text = StringDecoder.DecodeString(-2137958201);
            // 
            // chbSingleAccountExpiration
            // 
            this.chbSingleAccountExpiration.AutoSize = true;
            this.chbSingleAccountExpiration.Location = new System.Drawing.Point(121, 472);
            this.chbSingleAccountExpiration.Name = StringDecoder.DecodeString(-2137959726);
            this.chbSingleAccountExpiration.Size = new System.Drawing.Size(294, 17);
            this.chbSingleAccountExpiration.TabIndex = 37;
            this.chbSingleAccountExpiration.Text = StringDecoder.DecodeString(-2137959893);
            this.chbSingleAccountExpiration.UseVisualStyleBackColor = true;
            this.chbSingleAccountExpiration.CheckedChanged += new EventHandler(this.chbSingleAccountExpiration_CheckedChanged);
            // 
            // cbAccounts
            // 
            this.cbAccounts.AutoSize = true;
            this.cbAccounts.Location = new System.Drawing.Point(167, 278);
            this.cbAccounts.Name = StringDecoder.DecodeString(-2137959832);
            this.cbAccounts.Size = new System.Drawing.Size(228, 17);
            this.cbAccounts.TabIndex = 15;
            this.cbAccounts.Text = StringDecoder.DecodeString(-2137959862);
            this.cbAccounts.UseVisualStyleBackColor = true;
            this.cbAccounts.CheckedChanged += new System.EventHandler(this.cbAccounts_CheckedChanged);
            // 
            // chbUseCSV
            // 
            this.chbUseCSV.AutoSize = true;
            this.chbUseCSV.Location = new System.Drawing.Point(167, 205);
            this.chbUseCSV.Name = StringDecoder.DecodeString(-2137960008);
            this.chbUseCSV.Size = new System.Drawing.Size(150, 17);
            this.chbUseCSV.TabIndex = 9;
            this.chbUseCSV.Text = StringDecoder.DecodeString(-2137960052);
            this.chbUseCSV.UseVisualStyleBackColor = true;
            this.chbUseCSV.CheckedChanged += new System.EventHandler(this.OnChanged_chbUseCSV);
            // 
            // PENControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.chbUseCSV);
            this.Controls.Add(this.cbAccounts);
            this.Controls.Add(this.chbSingleAccountExpiration);
            this.Controls.Add(this.ebDayOfAccExpNotify);
            this.Controls.Add(this.btnEditorAccountExpT);
            this.Controls.Add(this.lbDayAccountNotification);
            this.Controls.Add(this.btnEditMngrTemp);
            this.Controls.Add(this.chbSendUsrCCToManager);
            this.Controls.Add(this.labelSeparatorFilters);
            this.Controls.Add(this.btnEditorAlterFromPen);
            this.Controls.Add(this.tbUsrMailFrom);
            this.Controls.Add(this.chbUsr);
            this.Controls.Add(this.chbSendSMS);
            this.Controls.Add(this.btnEditTemplateSMS);
            this.Controls.Add(this.labelSeparatorUsr);
            this.Controls.Add(this.lbRecipientsHint);
            this.Controls.Add(this.btnEditGroup);
            this.Controls.Add(this.chbFilterSmnNtfctnsByGr);
            this.Controls.Add(this.btnTesting);
            this.Controls.Add(this.lbProviderSetup);
            this.Controls.Add(this.btnProviderSetup);
            this.Controls.Add(this.cntbThirdInterval);
            this.Controls.Add(this.cntbSecondInterval);
            this.Controls.Add(this.cntbFirstInterval);
            this.Controls.Add(this.tbAdmNotificationDays);
            this.Controls.Add(this.ebFirstInterval);
            this.Controls.Add(this.lbAdmNotificationPeriod);
            this.Controls.Add(this.lbAdmNotificationDays);
            this.Controls.Add(this.btnEditThirdInterval);
            this.Controls.Add(this.lbDaysThirdInterval);
            this.Controls.Add(this.lbThirdInterval);
            this.Controls.Add(this.btnEditSecondInterval);
            this.Controls.Add(this.lbDaysSecondInterval);
            this.Controls.Add(this.lbSecondInterval);
            this.Controls.Add(this.btnEditFirstInterval);
            this.Controls.Add(this.rbPeriodicUsrOrAcntExp);
            this.Controls.Add(this.lbDaysFirstInterval);
            this.Controls.Add(this.rbSingleUsrExp);
            this.Controls.Add(this.btnEditTemplateExpDay);
            this.Controls.Add(this.btnEditReplicObjs);
            this.Controls.Add(this.cbSettForReplicObjs);
            this.Controls.Add(this.lbFirstInterval);
            this.Controls.Add(this.ebRecepients);
            this.Controls.Add(this.chbNotifyUsers);
            this.Controls.Add(this.chbNotifyAdmins);
            this.Controls.Add(this.chbEnProv);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.Title);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.hdrLabel);
            this.Controls.Add(this.lbLicense);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = StringDecoder.DecodeString(-2137959958);
            this.Size = new System.Drawing.Size(834, 644);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private PictureBox pbLogo;

        private Label hdrLabel;

        private Label Title;

        private Label labelInfo;

        private CheckBox chbEnProv;

        private CheckBox chbNotifyAdmins;

        private Label lbAdmNotificationPeriod;

        private Label lbAdmNotificationDays;

        private Button btnEditThirdInterval;

        private Label lbDaysThirdInterval;

        private Label lbThirdInterval;

        private Button btnEditSecondInterval;

        private Label lbDaysSecondInterval;

        private Label lbSecondInterval;

        private Button btnEditFirstInterval;

        private RadioButton rbPeriodicUsrOrAcntExp;

        private Label lbDaysFirstInterval;

        private RadioButton rbSingleUsrExp;

        private Button btnEditTemplateExpDay;

        private Button btnEditReplicObjs;

        private CheckBox cbSettForReplicObjs;

        private Label lbFirstInterval;

        private TextBox ebRecepients;

        private CheckBox chbNotifyUsers;

        private TextBox ebFirstInterval;

        private TextBox tbAdmNotificationDays;

        private TextBox cntbFirstInterval;

        private TextBox cntbSecondInterval;

        private TextBox cntbThirdInterval;

        private Label lbProviderSetup;

        private Button btnProviderSetup;

        private LinkLabel lbLicense;

        private Button btnTesting;

        private Button btnEditGroup;

        private CheckBox chbFilterSmnNtfctnsByGr;

        private Label lbRecipientsHint;

        private Label labelSeparatorUsr;

        private Button btnEditTemplateSMS;

        private CheckBox chbSendSMS;

        private CheckBox chbUsr;

        private TextBox tbUsrMailFrom;

        private Button btnEditorAlterFromPen;

        private Label labelSeparatorFilters;

        private CheckBox chbSendUsrCCToManager;

        private Button btnEditMngrTemp;

        private TextBox ebDayOfAccExpNotify;

        private Button btnEditorAccountExpT;

        private Label lbDayAccountNotification;

        private CheckBox chbSingleAccountExpiration;

        private CheckBox cbAccounts;

        private CheckBox chbUseCSV;
    }
}
