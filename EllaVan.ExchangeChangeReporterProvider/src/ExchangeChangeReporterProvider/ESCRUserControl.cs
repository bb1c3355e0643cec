/*
 * A settings page for one provider, hosted in a management-console form view. Initialize runs
 * first and sets formView; most other methods read formView, so they depend on it. Each time the
 * view is shown, LoadConfig checks licensing and then support. If either check fails, the page
 * shows only a link label. Otherwise it loads the configuration from the client proxy, copies it
 * into the controls and wires the action buttons once. Every user edit changes
 * configurator.Configuration and calls SaveConfig, which writes the whole object back through the
 * proxy. A disabled schedule task forces the provider off.
 */
using ADCRLib.AdcrProviderPages;
using ADCRLib;
using ADCRLib.Providers;
using ADCRLib.Controls.AdvancedFormControls;
using System.Diagnostics;
using EllaVan.SnapInLib;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces;
using ADCRLib.Controls.ProviderPageContols;
using System.IO;
namespace EllaVan.ExchangeChangeReporterProvider
{
	public class ESCRUserControl : EllavanUserControl, IFormViewControl
	{
		#region PrivateClass

		/// <summary>
		/// Presents a raw window handle as an IWin32Window. Initialize sets it from the host
		/// process's main window, and RunAuditWizard passes it to the wizard as an argument.
		/// </summary>
		private sealed class WindowHandleWrapper : IWin32Window
		{
			private nint handle;

			public nint Handle
			{
				get
				{
					return this.handle;
				}
			}

			public void SetHandle(nint value)
			{
				this.handle = value;
			}
		}
		#endregion

		/// <summary>
		/// Holds the loaded settings. Each handler edits Configuration and then calls SaveConfig,
		/// which serializes and sends the whole object, not only the changed field.
		/// </summary>
		private EXCRConfigurator configurator = new EXCRConfigurator();

		private WindowHandleWrapper ownerWindow;

		private ProviderPageActionsHelper actionsHelper;

		/// <summary>
		/// LoadConfig runs on every show. This flag keeps the action-button events from being
		/// subscribed more than once.
		/// </summary>
		private bool handlersRegistered = false;

		private ProviderFormView formView;

		private IContainer components = null;

		private MailRecipientsUserControl mailRecipientsControl;

		private Label descriptionLabel;

		private Label titleLabel;

		private Label separatorLabel;

		private PictureBox iconPictureBox;

		private CheckBox enableCheckBox;

		private LinkLabel licenseLinkLabel;

		private Panel actionsPanel;

		private AuditWizardUserControl auditWizardControl;

		private NOMBAUserControl nombaControl;

		private CheckBox useAgentsCheckBox;

		private ChangeViewerUserControl changeViewerControl;

		private AdvancedOptionsUserControl advancedOptionsControl;

		public ESCRUserControl()
		{
			this.InitializeComponent();
			// Subscribes to a shared static event. Dispose removes the subscription so the shared
			// object stops holding this control.
			CommonProviderData.TaskSettings.Updated += this.TaskSettingsUpdated;
			base.Dock = DockStyle.Fill;
		}

		private void TaskSettingsUpdated(object sender, EventArgs args)
		{
			// Forwards settings changes to the proxy. Requires Initialize to have set formView
			// first.
			this.formView.ClientProxy.UpdateProvider(sender, args);
		}

		private void ShowLicenseWarning()
		{
			// Hides and disables the settings so nothing can be changed. It then copies the text
			// and links from a label built for the current license state into the visible
			// licenseLinkLabel.
			this.mailRecipientsControl.Hide();
			this.useAgentsCheckBox.Hide();
			this.enableCheckBox.Checked = false;
			this.enableCheckBox.Enabled = false;
			this.actionsPanel.Hide();
			bool flag = false;
			LicenseType licenseType = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.Exchange, ref flag);
			LinkLabel linkLabel = new LinkLabel();
			if (licenseType == LicenseType.NotActivated)
			{
				SupportLicenseChecker.GetLicenseNotValidLink(ref linkLabel, (ProviderReference)this.formView.ClientProxy);
			}
			else
			{
				linkLabel = Shared_Methods.GetLinkLabel(licenseType, eSessionProvider.Exchange);
			}
			this.licenseLinkLabel.Text = linkLabel.Text;
			// Clears the links first so a repeated call does not keep links from an earlier state.
			// The links are added one at a time from the temporary label.
			this.licenseLinkLabel.Links.Clear();
			foreach (LinkLabel.Link link in linkLabel.Links)
			{
				this.licenseLinkLabel.Links.Add(link);
			}
			this.licenseLinkLabel.Show();
		}

		/// <summary>
		/// Called before the view is shown. Sets formView, which most members dereference, and
		/// captures the host main-window handle that becomes the wizard's owner.
		/// </summary>
		void IFormViewControl.Initialize(FormView view)
		{
			this.formView = (ProviderFormView)view;
			base.LicenseClickSender = view;
			this.ownerWindow = new WindowHandleWrapper();
			this.ownerWindow.SetHandle(Process.GetCurrentProcess().MainWindowHandle);
		}

		private void RegisterActionHandlers()
		{
			if (!this.handlersRegistered)
			{
				// actionsHelper is created only here, so the change-viewer button works only after
				// a LoadConfig that passed both checks.
				this.actionsHelper = new ProviderPageActionsHelper(eSessionProvider.Exchange, ((ProviderReference)this.formView.ClientProxy).ManagedObjectDisplayName);
				this.auditWizardControl.RunAuditButtonClickedEvent += new AuditWizardUserControl.RunAuditButtonClicked(this.RunAuditWizard);
				this.nombaControl.RunNOMBAButtonClickedEvent += new NOMBAUserControl.RunNOMBAButtonClicked(this.RunNomba);
				this.changeViewerControl.RunChangeViewerButtonClickedEvent += delegate()
				{
					this.actionsHelper.RunChangeViewer();
				};
				this.changeViewerControl.LinkViewSRSClickedEvent += new ChangeViewerUserControl.LinkViewSRSClicked(this.ViewSrsReports);
				// Shows the flag in a modal dialog. The configuration changes and is saved only
				// when the dialog returns OK, so Cancel leaves the setting as it was.
				this.advancedOptionsControl.AdvancedOptionsButtomClickedEvent += delegate()
				{
					AdvancedECRUserControl advancedECRUserControl = new AdvancedECRUserControl(this.configurator.Configuration.bSCOMIntegrationECR, false, string.Empty, string.Empty);
					AdvancedForm advancedForm = new AdvancedForm(advancedECRUserControl);
					advancedForm.ShowDialog(this);
					if (advancedForm.DialogResult == DialogResult.OK)
					{
						this.configurator.Configuration.bSCOMIntegrationECR = advancedECRUserControl.bSCOMIntegrationECR;
						this.SaveConfig();
					}
				};
				this.handlersRegistered = true;
			}
		}

		private void RunNomba()
		{
			// An empty path means the user is asked and, on Yes, a fixed target is started.
			// Otherwise the executable is started in that directory, and the method does not wait
			// for it.
			string text = this.GetNombaPath();
			if (string.IsNullOrEmpty(text))
			{
				DialogResult dialogResult = MessageBox.Show(this, f.bn(1107070772), f.bn(1107070898), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (dialogResult == DialogResult.Yes)
				{
					System.Diagnostics.Process.Start(f.bn(1107070922));
				}
			}
			else
			{
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.WorkingDirectory = text;
				processStartInfo.FileName = f.bn(1107070513);
				process.StartInfo = processStartInfo;
				process.Start();
			}
		}

		private string GetNombaPath()
		{
			string text = string.Empty;
			// A null registry result yields an empty string instead of null, which sends RunNomba
			// down its prompt branch.
			object registryDBSetting = DB_Utils.GetRegistryDBSetting(string.Empty, f.bn(1107070497), f.bn(1107072220));
			if (registryDBSetting != null)
			{
				text = registryDBSetting.ToString();
			}
			return text;
		}

		public eSessionProvider GetProviderTypeEnum(string prov_display_name)
		{
			// Looks up the display name in the configurator's MetaProviders and maps its
			// ProviderOrder to the enum.
			int providerOrder = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)this.formView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
			return Shared_Methods.GetProviderEnumByOrder(providerOrder);
		}

		public void LoadConfig()
		{
			string text = string.Empty;
			// Licensing is checked before support. Either failure returns before Load, so the
			// controls keep their designer defaults and no handlers are registered. A support
			// failure also rebuilds the link label from the returned message text.
			bool flag = SupportLicenseChecker.CheckBuildForValidSupport((ProviderReference)this.formView.ClientProxy, out text);
			bool flag2 = LicenseHelperNMC.IsThisProviderLicensed(((ProviderReference)this.formView.ClientProxy).ProviderOrder);
			if (!flag2)
			{
				this.ShowLicenseWarning();
				return;
			}
			if (!flag)
			{
				this.ShowLicenseWarning();
				SupportLicenseChecker.GetSupportNotValidLinkLabel(text, ref this.licenseLinkLabel);
				this.licenseLinkLabel.Show();
				return;
			}
			// Load must come before ApplyConfiguration, which reads configurator.Configuration.
			// Handlers are registered last.
			this.configurator.Load(this.formView.ClientProxy.ProviderConfiguration);
			this.ApplyConfiguration();
			this.RegisterActionHandlers();
		}

		public void SaveConfig()
		{
			try
			{
				// A COMException from the proxy is shown to the user and not rethrown, so callers
				// carry on as though the save happened. Other exception types propagate.
				this.formView.ClientProxy.ProviderConfiguration = this.configurator.Save();
				this.formView.ClientProxy.Update();
			}
			catch (COMException ex)
			{
				MessageBox.Show(this, ex.Message, b.aq(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void ApplyConfiguration()
		{
			// Setting useAgentsCheckBox raises CheckedChanged when the value differs, which saves
			// again. enableCheckBox listens only to Click, so setting it here does not save.
			this.useAgentsCheckBox.Checked = this.configurator.Configuration.UseAgents;
			this.enableCheckBox.Checked = this.configurator.Configuration.EnableProvider;
			this.InitializeMailRecipients();
			this.UpdateControlsState();
		}

		private void InitializeMailRecipients()
		{
			this.mailRecipientsControl.InitializeMailRecipientsProvider(this.configurator.Configuration);
			this.mailRecipientsControl.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(this.MailRecipientsChangedHandler);
		}

		/// <summary>
		/// Any change reported by the recipients control saves the whole configuration.
		/// </summary>
		public void MailRecipientsChangedHandler()
		{
			this.SaveConfig();
		}

		private void UseAgentsCheckedChanged(object sender, EventArgs args)
		{
			this.configurator.Configuration.UseAgents = this.useAgentsCheckBox.Checked;
			this.SaveConfig();
		}

		private void EnableCheckBoxClick(object sender, EventArgs args)
		{
			// When the provider is switched on while its schedule task is disabled, the user is
			// warned. The task is then saved as enabled under the managed object's current account
			// name and password.
			if (this.enableCheckBox.Checked)
			{
				ProviderReference providerReference = (ProviderReference)this.formView.ClientProxy;
				Task scheduleTask = providerReference.ScheduleTask;
				if (scheduleTask.Flags == TaskFlags.Disabled)
				{
					string str = f.bn(1107070572);
					MessageBox.Show(string.Format(a.ad(), str, f.bn(1107070597)), b.aq(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					scheduleTask.Flags &= TaskFlags.Disabled;
					string currentAccountName = ((ManagedObject)providerReference.ManagedObject).CurrentAccountName;
					string currentAccountPassword = ((ManagedObject)providerReference.ManagedObject).CurrentAccountPassword;
					scheduleTask.Flags &= ~TaskFlags.Disabled;
					scheduleTask.SetAccountInformation(currentAccountName, currentAccountPassword);
					scheduleTask.Save();
					scheduleTask.Close();
				}
			}
			// UpdateControlsState runs before the value is stored. If the task is still disabled,
			// it clears the box, and EnableProvider is saved as false.
			this.UpdateControlsState();
			this.configurator.Configuration.EnableProvider = this.enableCheckBox.Checked;
			this.SaveConfig();
		}

		private void UpdateControlsState()
		{
			// Compares Flags for equality with Disabled. When the task is disabled, the enable box
			// is cleared and the dependent controls are disabled, whatever the saved setting says.
			if (((ProviderReference)this.formView.ClientProxy).ScheduleTask.Flags != TaskFlags.Disabled)
			{
				this.mailRecipientsControl.Enabled = this.enableCheckBox.Checked;
				this.actionsPanel.Enabled = this.enableCheckBox.Checked;
				return;
			}
			this.enableCheckBox.Checked = false;
			this.mailRecipientsControl.Enabled = false;
			this.actionsPanel.Enabled = false;
		}

		private void RunAuditWizard()
		{
			try
			{
				ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.WorkingDirectory = CommonSharedFunctions.get_path(f.bn(1107072099));
				processStartInfo.FileName = f.bn(1107070714);
				processStartInfo.Arguments = f.bn(1107070699) + this.ownerWindow.Handle.ToString();
				// The path is built by joining directory and file name with no separator. get_path
				// must therefore return a directory that ends in a separator.
				if (!File.Exists(processStartInfo.WorkingDirectory + processStartInfo.FileName))
				{
					// A missing executable is reported to the user and then thrown, so the catch
					// traces it. Start failures are also only traced, not rethrown.
					MessageBox.Show(a.z(), a.x(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					throw new Exception(a.z());
				}
				System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStartInfo);
				// Blocks the UI thread until the wizard process exits.
				process.WaitForExit();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(f.bn(1107070230), new object[]
				{
					ex.Message
				});
			}
		}

		private void ViewSrsReports()
		{
			// Passes the proxy as Tag and lets the scope node notify the other nodes, which handle
			// the report request.
			NotifyEventArgs notifyEventArgs = new NotifyEventArgs();
			notifyEventArgs.Tag = this.formView.ClientProxy;
			notifyEventArgs.Action = ActionType.ViewSRSReports;
			((BaseScopeNode)this.formView.ScopeNode).NotifyNodes(this.formView, notifyEventArgs);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removes the static event subscription only on deterministic disposal.
				CommonProviderData.TaskSettings.Updated -= this.TaskSettingsUpdated;
			}
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. licenseLinkLabel starts hidden, and useAgentsCheckBox starts hidden
		/// and disabled, so each appears only where code changes that.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ESCRUserControl));
			this.descriptionLabel = new Label();
			this.titleLabel = new Label();
			this.separatorLabel = new Label();
			this.iconPictureBox = new PictureBox();
			this.enableCheckBox = new CheckBox();
			this.licenseLinkLabel = new LinkLabel();
			this.mailRecipientsControl = new MailRecipientsUserControl();
			this.actionsPanel = new Panel();
			this.auditWizardControl = new AuditWizardUserControl();
			this.useAgentsCheckBox = new CheckBox();
			this.changeViewerControl = new ChangeViewerUserControl();
			this.advancedOptionsControl = new AdvancedOptionsUserControl();
			this.nombaControl = new NOMBAUserControl();
			((ISupportInitialize)this.iconPictureBox).BeginInit();
			this.actionsPanel.SuspendLayout();
			base.SuspendLayout();
			this.descriptionLabel.Font = new Font(f.bn(1107070252), 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.descriptionLabel.ForeColor = Color.Black;
			this.descriptionLabel.Location = new Point(93, 109);
			this.descriptionLabel.Name = f.bn(1107070301);
			this.descriptionLabel.Size = new Size(672, 44);
			this.descriptionLabel.TabIndex = 110;
			this.descriptionLabel.Text = f.bn(1107070288);
			this.titleLabel.AutoSize = true;
			this.titleLabel.Font = new Font(f.bn(1107070252), 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.titleLabel.ForeColor = Color.FromArgb(0, 51, 153);
			this.titleLabel.Location = new Point(77, 80);
			this.titleLabel.Name = f.bn(1107069488);
			this.titleLabel.Size = new Size(197, 21);
			this.titleLabel.TabIndex = 109;
			this.titleLabel.Text = f.bn(1107070413);
			this.separatorLabel.BorderStyle = BorderStyle.Fixed3D;
			this.separatorLabel.Location = new Point(149, 91);
			this.separatorLabel.Name = f.bn(1107074342);
			this.separatorLabel.Size = new Size(669, 2);
			this.separatorLabel.TabIndex = 108;
			this.separatorLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.iconPictureBox.Image = (Image)componentResourceManager.GetObject(f.bn(1107074388));
			this.iconPictureBox.Location = new Point(23, 74);
			this.iconPictureBox.Name = f.bn(1107074428);
			this.iconPictureBox.Size = new Size(48, 48);
			this.iconPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
			this.iconPictureBox.TabIndex = 107;
			this.iconPictureBox.TabStop = false;
			this.enableCheckBox.AutoSize = true;
			this.enableCheckBox.Font = new Font(f.bn(1107070252), 9f);
			this.enableCheckBox.ForeColor = Color.Black;
			this.enableCheckBox.Location = new Point(81, 156);
			this.enableCheckBox.Name = f.bn(1107070450);
			this.enableCheckBox.Size = new Size(206, 19);
			this.enableCheckBox.TabIndex = 113;
			this.enableCheckBox.Text = f.bn(1107069969);
			this.enableCheckBox.UseVisualStyleBackColor = true;
			this.enableCheckBox.Click += new EventHandler(this.EnableCheckBoxClick);
			this.licenseLinkLabel.Font = new Font(f.bn(1107070252), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.licenseLinkLabel.ForeColor = Color.Black;
			this.licenseLinkLabel.Location = new Point(80, 183);
			this.licenseLinkLabel.Margin = new Padding(0);
			this.licenseLinkLabel.Name = f.bn(1107069998);
			this.licenseLinkLabel.Size = new Size(735, 264);
			this.licenseLinkLabel.TabIndex = 114;
			this.licenseLinkLabel.Visible = false;
			this.licenseLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(delegate(object sender, LinkLabelLinkClickedEventArgs args)
			{
				if (args.Link.Name == f.bn(1107070627))
				{
					Shared_Methods.RunEllaVanSalesURL(((IChangeReporterWebPresenter)((ProviderReference)this.formView.ClientProxy).ProviderInterfaces).WebCode);
				}
				if (args.Link.Name == f.bn(1107070679))
				{
					Shared_Methods.RunEllaVanOrderSupportURL(f.bn(1107070656));
				}
			});
			this.mailRecipientsControl.BackColor = Color.White;
			this.mailRecipientsControl.Location = new Point(81, 191);
			this.mailRecipientsControl.Name = f.bn(1107074751);
			this.mailRecipientsControl.Size = new Size(715, 218);
			this.mailRecipientsControl.TabIndex = 112;
			this.actionsPanel.Controls.Add(this.auditWizardControl);
			this.actionsPanel.Controls.Add(this.useAgentsCheckBox);
			this.actionsPanel.Controls.Add(this.changeViewerControl);
			this.actionsPanel.Controls.Add(this.advancedOptionsControl);
			this.actionsPanel.Controls.Add(this.nombaControl);
			this.actionsPanel.Location = new Point(46, 403);
			this.actionsPanel.Name = f.bn(1107070041);
			this.actionsPanel.Size = new Size(784, 406);
			this.actionsPanel.TabIndex = 134;
			this.auditWizardControl.BackColor = Color.Transparent;
			this.auditWizardControl.Icon = (Image)componentResourceManager.GetObject(f.bn(1107070025));
			this.auditWizardControl.Location = new Point(30, 20);
			this.auditWizardControl.Name = f.bn(1107070058);
			this.auditWizardControl.Size = new Size(745, 66);
			this.auditWizardControl.TabIndex = 132;
			this.useAgentsCheckBox.AutoSize = true;
			this.useAgentsCheckBox.Enabled = false;
			this.useAgentsCheckBox.Font = new Font(f.bn(1107070252), 9f);
			this.useAgentsCheckBox.ForeColor = Color.Black;
			this.useAgentsCheckBox.Location = new Point(37, 3);
			this.useAgentsCheckBox.Name = f.bn(1107070088);
			this.useAgentsCheckBox.Size = new Size(454, 19);
			this.useAgentsCheckBox.TabIndex = 111;
			this.useAgentsCheckBox.Text = f.bn(1107070136);
			this.useAgentsCheckBox.UseVisualStyleBackColor = true;
			this.useAgentsCheckBox.Visible = false;
			this.useAgentsCheckBox.CheckedChanged += new EventHandler(this.UseAgentsCheckedChanged);
			this.changeViewerControl.BackColor = Color.White;
			this.changeViewerControl.Icon = (Image)componentResourceManager.GetObject(f.bn(1107070179));
			this.changeViewerControl.Location = new Point(30, 207);
			this.changeViewerControl.Name = f.bn(1107067711);
			this.changeViewerControl.Size = new Size(745, 93);
			this.changeViewerControl.TabIndex = 133;
			this.advancedOptionsControl.BackColor = Color.White;
			this.advancedOptionsControl.Icon = (Image)componentResourceManager.GetObject(f.bn(1107067740));
			this.advancedOptionsControl.Location = new Point(30, 312);
			this.advancedOptionsControl.Name = f.bn(1107067765);
			this.advancedOptionsControl.Size = new Size(745, 66);
			this.advancedOptionsControl.TabIndex = 134;
			this.nombaControl.BackColor = Color.Transparent;
			this.nombaControl.Location = new Point(30, 97);
			this.nombaControl.Name = f.bn(1107067799);
			this.nombaControl.Size = new Size(745, 97);
			this.nombaControl.TabIndex = 135;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.AutoScroll = true;
			this.BackColor = Color.White;
			base.Controls.Add(this.mailRecipientsControl);
			base.Controls.Add(this.actionsPanel);
			base.Controls.Add(this.enableCheckBox);
			base.Controls.Add(this.descriptionLabel);
			base.Controls.Add(this.titleLabel);
			base.Controls.Add(this.separatorLabel);
			base.Controls.Add(this.iconPictureBox);
			base.Controls.Add(this.licenseLinkLabel);
			base.Name = f.bn(1107067836);
			base.Size = new Size(707, 502);
			base.Controls.SetChildIndex(this.licenseLinkLabel, 0);
			base.Controls.SetChildIndex(this.iconPictureBox, 0);
			base.Controls.SetChildIndex(this.separatorLabel, 0);
			base.Controls.SetChildIndex(this.titleLabel, 0);
			base.Controls.SetChildIndex(this.descriptionLabel, 0);
			base.Controls.SetChildIndex(this.enableCheckBox, 0);
			base.Controls.SetChildIndex(this.actionsPanel, 0);
			base.Controls.SetChildIndex(this.mailRecipientsControl, 0);
			((ISupportInitialize)this.iconPictureBox).EndInit();
			this.actionsPanel.ResumeLayout(false);
			this.actionsPanel.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
