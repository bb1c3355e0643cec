/*
 * A wizard page that collects mail recipients through CommonMailRecipientsUserControl. OnNext
 * replaces the shared subscription's address list with the ones entered. If there are none, it
 * asks the user for a yes/no confirmation, and the subscription's addresses are left as they were.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class StepTwo : WizardPage
    {
        private IContainer components = null;
        private CommonMailRecipientsUserControl senderRecipientsController;
        private SubscriptionWizardData _objSubscriptionWizardData;

        public StepTwo(WizardSheet wizard, SubscriptionWizardData wizardData)
              : base(wizard)
        {
            _objSubscriptionWizardData = wizardData;
            Headline = LocalizedStrings.GetLocalizedText20();
            InitializeComponent();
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
            this.senderRecipientsController = new CommonMailRecipientsUserControl(StringDecoder.LookupString(-310032460));
            this.SuspendLayout();
            // 
            // senderRecipientsController
            // 
            this.senderRecipientsController.BackColor = System.Drawing.Color.Transparent;
            this.senderRecipientsController.Location = new System.Drawing.Point(10, 10);
            this.senderRecipientsController.Name = StringDecoder.LookupString(-310032486);
            this.senderRecipientsController.Size = new System.Drawing.Size(482, 278);
            this.senderRecipientsController.TabIndex = 1;
            // 
            // StepTwo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.senderRecipientsController);
            this.Name = StringDecoder.LookupString(-310032400);
            this.Size = new System.Drawing.Size(512, 297);
            this.ResumeLayout(false);
        }

        public override bool OnNext()
        {
            if (senderRecipientsController.MailAddresses.Count > 0)
            {
                // Clearing before AddRange means revisiting the page replaces the recipients
                // instead of adding duplicates.
                _objSubscriptionWizardData.Subscription.MailAddresses.Clear();
                _objSubscriptionWizardData.Subscription.MailAddresses.AddRange(senderRecipientsController.MailAddresses);
                return true;
            }

            // With no recipients, moving on is allowed only if the user answers Yes; No keeps the
            // wizard on this page.
            DialogResult result = MessageBox.Show(this, LocalizedStrings.GetLocalizedText16(), LocalizedStrings.GetLocalizedText21(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
                return true;
            return false;
        }
    }
}
