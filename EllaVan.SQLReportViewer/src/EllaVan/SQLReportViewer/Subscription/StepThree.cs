/*
 * A wizard page where the user sets the report's parameters, output format and whether to send an
 * empty report. When the page is shown for a new report, it copies the subscription's values into
 * the filter control, starts that control loading asynchronously and opens a modal waiting form.
 * While it loads, the control's progress events update the waiting text. Its completion event
 * closes the form, remembers the loaded report and enables Next. OnNext validates the filters and
 * writes the chosen values back into the shared SubscriptionWizardData.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EllaVanLib.WizardFramework;
using sessioninterfaces;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class StepThree : WizardPage
    {
        private ReportParametersHandler _reportParametersHandler;
        private SubscriptionWizardData _objSubscriptionWizardData;
        private WaitingForm _waitingForm;
        /// <summary>
        /// Name of the report whose filters last loaded without error; it is set to empty after a
        /// failed load so the next activation loads again.
        /// </summary>
        private string _prevReportName;

        private IContainer components = null;
        private SubscriptionFiltersUserControl _objReportFiltersUserControl;

        public StepThree(WizardSheet wizard, SubscriptionWizardData wizardData, ReportParametersHandler parametersHandler)
              : base(wizard)
        {
            _objSubscriptionWizardData = wizardData;
            _reportParametersHandler = parametersHandler;
            Headline = LocalizedStrings.GetLocalizedText19();
            InitializeComponent();
        }

        public override void OnActivated()
        {
            // Reloading only when the report changed keeps the user's filter edits when they go
            // back and then forward with the same report.
            if(string.IsNullOrEmpty(_prevReportName) || _prevReportName!= _objSubscriptionWizardData.Subscription.Report.Name )
            {
               _objReportFiltersUserControl.ReportParametersHandler = _reportParametersHandler;
               _objReportFiltersUserControl.ReportServerUrl = _objSubscriptionWizardData.ProviderReference.SQLReportingSettings.SRSReportServer;
               _objReportFiltersUserControl.ReportParameters = _objSubscriptionWizardData.Subscription.ReportParameters;
               _objReportFiltersUserControl.Report = _objSubscriptionWizardData.Subscription.Report;
               _objReportFiltersUserControl.SendEmptyReport = _objSubscriptionWizardData.Subscription.SendIfEmpty;
               _objReportFiltersUserControl.SelectedReportExtensionItem = _objSubscriptionWizardData.Subscription.Extension;
               // The load runs in the background; ShowDialog below blocks until
               // ReportFiltersUserControl_InitializationCompleted closes the waiting form.
               _objReportFiltersUserControl.LoadFilderControlsAsync();
               _waitingForm = new WaitingForm();
               _waitingForm.ShowDialog();
            }
        }

        public override bool OnNext()
        {
            // SetFilterFocus is passed so the validator can focus the bad filter; returning false
            // keeps the wizard on this page.
            if (!ParameterValidator.ValidateQueryParameters(this._objReportFiltersUserControl.RetrieveReportParameters(), this, _objReportFiltersUserControl.SetFilterFocus))
                return false;

            _objSubscriptionWizardData.Subscription.Enabled = true;

            _objSubscriptionWizardData.Subscription.ReportParameters = _objReportFiltersUserControl.RetrieveReportParameters();
            _objSubscriptionWizardData.Subscription.Extension = _objReportFiltersUserControl.Extension;
            _objSubscriptionWizardData.Subscription.SendIfEmpty = _objReportFiltersUserControl.SendIfEmpty;
            // The list id is the hash code ReportRenderer computes from the extension list the
            // control currently offers.
            _objSubscriptionWizardData.Subscription.ExtensionListId = ReportRenderer.GetExtensionListHashCode(_objReportFiltersUserControl.ReportExtensionList);

            // A failure while saving the extension list is only traced, so it never stops the user
            // from moving to the next page.
            try
            {
                SaveAvailableExtensions(_objReportFiltersUserControl.ReportExtensionList);
            }
            catch (System.Exception exc)
            {
                Trace.TraceError("SaveAvailableExtensions.Exception: {0}", new[] { exc.ToString() });
            }

            return true;
        }

        private void SaveAvailableExtensions(List<AvailableReportExtension> reportExtensionList)
        {
            ReportRenderer.SaveExtensionList(reportExtensionList);
        }

        private void ReportDownloader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress text is shown only while the waiting form is open; the event's UserState
            // must be non-null.
            if(_waitingForm != null && _waitingForm.Visible)
                _waitingForm.DescriptionText = e.UserState.ToString();
        }

        private void ReportFiltersUserControl_InitializationCompleted(object sender, InitializationCompletedEventArgs e)
        {
            // After an error the stored name is cleared, so the same report is loaded again on the
            // next activation.
            _prevReportName = e.Error == null ? _objSubscriptionWizardData.Subscription.Report.Name : string.Empty;
            // Next stays disabled after a failed load, so OnNext cannot run with filters that were
            // never loaded.
            Wizard.EnableButton(NavButtonType.Next, e.Error == null);
            if (_waitingForm != null && _waitingForm.Visible)
                _waitingForm.Close();

            if (e.Error == null)
                return;

            // A report missing on the server is shown inside a localized message and is not
            // traced; any other error is shown as is and also traced.
            if (e.Error is ReportServerItemNotFoundException)
            {
                string msg = string.Format(LocalizedStrings.GetLocalizedText01(), e.Error.Message);
                ErrorHandlerHelper.ErrorBox(msg, this);
                return;
            }

            ErrorHandlerHelper.ErrorBox(e.Error.Message, this);
            Trace.TraceError(StringDecoder.LookupString(-310031602), new object[] { e.Error.ToString() });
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
            this._objReportFiltersUserControl = new SubscriptionFiltersUserControl();
            this.SuspendLayout();
            // 
            // _objReportFiltersUserControl
            // 
            this._objReportFiltersUserControl.BackColor = System.Drawing.SystemColors.Control;
            this._objReportFiltersUserControl.FiltersElemntInterval = 160;
            this._objReportFiltersUserControl.Location = new System.Drawing.Point(10, 10);
            this._objReportFiltersUserControl.Mode = Microsoft.Reporting.WinForms.ProcessingMode.Remote;
            this._objReportFiltersUserControl.Name = StringDecoder.LookupString(-310031512);
            this._objReportFiltersUserControl.Report = null;
            this._objReportFiltersUserControl.ReportParametersHandler = null;
            this._objReportFiltersUserControl.ReportServerUrl = null;
            this._objReportFiltersUserControl.SelectedReportExtensionItem = null;
            this._objReportFiltersUserControl.SendEmptyReport = false;
            this._objReportFiltersUserControl.Size = new System.Drawing.Size(489, 284);
            this._objReportFiltersUserControl.TabIndex = 0;
            this._objReportFiltersUserControl.UseCachedMode = false;
            this._objReportFiltersUserControl.InitializationCompleted += new ReportFiltersUserControl.InitializationCompletedEventHandler(this.ReportFiltersUserControl_InitializationCompleted);
            this._objReportFiltersUserControl.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ReportDownloader_ProgressChanged);
            // 
            // StepThree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._objReportFiltersUserControl);
            this.Name = StringDecoder.LookupString(-310031534);
            this.Size = new System.Drawing.Size(513, 297);
            this.ResumeLayout(false);
        }
    }
}
