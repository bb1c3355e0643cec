// Part of ADCRLib, missing from the tree and written from its callers, the change-reporter providers'
// console pages (090 ESCRUserControl): the action blocks of a provider page (each an icon, a text and
// a button that raises an event), the advanced options dialog, the page's action helper and the task
// settings notice.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using sessioninterfaces;

namespace ADCRLib.Controls.ProviderPageContols
{
    public class ActionBlockUserControl : UserControl
    {
        private readonly PictureBox iconBox = new PictureBox { Location = new Point(0, 0), Size = new Size(48, 48) };
        protected readonly Label TextLabel = new Label { Location = new Point(56, 4), Size = new Size(420, 36) };
        protected readonly Button ActionButton = new Button { Location = new Point(56, 40), Size = new Size(160, 23) };

        public ActionBlockUserControl(string text, string buttonText)
        {
            TextLabel.Text = text;
            ActionButton.Text = buttonText;
            Controls.AddRange(new Control[] { iconBox, TextLabel, ActionButton });
        }

        public Image Icon
        {
            get { return iconBox.Image; }
            set { iconBox.Image = value; }
        }
    }

    public class AuditWizardUserControl : ActionBlockUserControl
    {
        public delegate void RunAuditButtonClicked();
        public event RunAuditButtonClicked RunAuditButtonClickedEvent;

        public AuditWizardUserControl() : base("Check and set the audit settings the change reporter needs.", "Run Audit Wizard")
        {
            ActionButton.Click += delegate { if (RunAuditButtonClickedEvent != null) RunAuditButtonClickedEvent(); };
        }
    }

    public class NOMBAUserControl : ActionBlockUserControl
    {
        public delegate void RunNOMBAButtonClicked();
        public event RunNOMBAButtonClicked RunNOMBAButtonClickedEvent;

        public NOMBAUserControl() : base("Audit non-owner access to mailboxes.", "Run Non-Owner Mailbox Access")
        {
            ActionButton.Click += delegate { if (RunNOMBAButtonClickedEvent != null) RunNOMBAButtonClickedEvent(); };
        }
    }

    public class ChangeViewerUserControl : ActionBlockUserControl
    {
        public delegate void RunChangeViewerButtonClicked();
        public delegate void LinkViewSRSClicked();
        public event RunChangeViewerButtonClicked RunChangeViewerButtonClickedEvent;
        public event LinkViewSRSClicked LinkViewSRSClickedEvent;
        private readonly LinkLabel srsLink = new LinkLabel { Text = "View SQL Server Reporting Services reports", Location = new Point(230, 44), AutoSize = true };

        public ChangeViewerUserControl() : base("Browse the collected changes.", "Run Change Viewer")
        {
            Controls.Add(srsLink);
            ActionButton.Click += delegate { if (RunChangeViewerButtonClickedEvent != null) RunChangeViewerButtonClickedEvent(); };
            srsLink.LinkClicked += delegate { if (LinkViewSRSClickedEvent != null) LinkViewSRSClickedEvent(); };
        }
    }

    public class AdvancedOptionsUserControl : ActionBlockUserControl
    {
        public delegate void AdvancedOptionsButtomClicked();
        public event AdvancedOptionsButtomClicked AdvancedOptionsButtomClickedEvent;

        public AdvancedOptionsUserControl() : base("Options of the change reporter.", "Advanced Options")
        {
            ActionButton.Click += delegate { if (AdvancedOptionsButtomClickedEvent != null) AdvancedOptionsButtomClickedEvent(); };
        }
    }
}

namespace ADCRLib.Controls.AdvancedFormControls
{
    /// <summary>The Exchange change reporter's advanced options: integration with SCOM.</summary>
    public class AdvancedECRUserControl : UserControl
    {
        private readonly CheckBox scomCheckBox = new CheckBox { Text = "Integrate with System Center Operations Manager", Location = new Point(8, 8), AutoSize = true };

        public AdvancedECRUserControl(bool scomIntegrationECR, bool readOnly, string userName, string password)
        {
            scomCheckBox.Checked = scomIntegrationECR;
            scomCheckBox.Enabled = !readOnly;
            Size = new Size(360, 60);
            Controls.Add(scomCheckBox);
        }

        public bool bSCOMIntegrationECR
        {
            get { return scomCheckBox.Checked; }
        }
    }

    /// <summary>A dialog that shows an options control with OK and Cancel.</summary>
    public class AdvancedForm : Form
    {
        public AdvancedForm(UserControl optionsControl)
        {
            Text = "Advanced Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            optionsControl.Dock = DockStyle.Fill;
            Controls.Add(optionsControl);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(optionsControl.Width, optionsControl.Height + 50);
        }
    }
}

namespace ADCRLib.AdcrProviderPages
{
    /// <summary>The actions a provider page starts for its managed object.</summary>
    public class ProviderPageActionsHelper
    {
        private readonly eSessionProvider provider;
        private readonly string managedObjectDisplayName;

        public ProviderPageActionsHelper(eSessionProvider provider, string managedObjectDisplayName)
        {
            this.provider = provider;
            this.managedObjectDisplayName = managedObjectDisplayName;
        }

        /// <summary>Starts the Change Viewer on the managed object's changes; a missing viewer is reported.</summary>
        public void RunChangeViewer()
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(CommonSharedFunctions.get_path("Change Viewer") + "ChangeViewer.exe",
                    string.Format("\"{0}\" \"{1}\"", provider, managedObjectDisplayName));
                Process.Start(info);
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox("Cannot run the Change Viewer.", ex, null);
            }
        }
    }

    /// <summary>The task settings the provider pages share; Updated tells the pages they changed.</summary>
    public static class CommonProviderData
    {
        public static readonly TaskSettingsData TaskSettings = new TaskSettingsData();
    }

    public class TaskSettingsData
    {
        public event EventHandler Updated;

        public void Update(object sender, EventArgs e)
        {
            if (Updated != null)
                Updated(sender, e);
        }
    }
}
