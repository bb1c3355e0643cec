/*
 * Wizard page that collects a report subscription's schedule through a scheduler control and, on
 * Next, stores it in the wizard data shared by the other pages. The designer code starts the
 * control on a daily schedule with day 1.
 */
using System;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVanLib.Controls.Scheduler;
using EllaVanLib.Controls;
using EllaVanLib.WizardFramework;

namespace EllaVan.SQLReportViewer.Subscription
{
	public class StepFour : WizardPage
	{
        private System.ComponentModel.IContainer components = null;
        private SchedulerUserControl schedulerUserControl;
        /// <summary>
        /// Shared with the other wizard pages; this page writes only Subscription.ScheduleInfo.
        /// </summary>
        private SubscriptionWizardData m_wizardData;

		public StepFour(EllaVanLib.WizardFramework.WizardSheet wizard, SubscriptionWizardData wizardData) : base(wizard)
		{
			InitializeComponent();
            m_wizardData = wizardData;
            this.Headline = LocalizedStrings.GetLocalizedText17();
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
            DayScheduleInfo dayScheduleInfo = new DayScheduleInfo();
            this.schedulerUserControl = new EllaVanLib.Controls.Scheduler.SchedulerUserControl();
            this.SuspendLayout();
            // 
            // schedulerUserControl
            // 
            this.schedulerUserControl.Location = new System.Drawing.Point(10, 19);
            this.schedulerUserControl.MinimumSize = new System.Drawing.Size(0, 276);
            this.schedulerUserControl.Name = "schedulerUserControl";
            dayScheduleInfo.Day = 1;
            this.schedulerUserControl.ScheduleDateInfo = dayScheduleInfo;
            this.schedulerUserControl.SelectedItem = "Daily";
            this.schedulerUserControl.Size = new System.Drawing.Size(470, 280);
            this.schedulerUserControl.StartDate = new System.DateTime(2013, 3, 6, 0, 0, 0, 0);
            this.schedulerUserControl.StartTime = new System.DateTime(2099, 1, 1, 3, 0, 0, 0);
            this.schedulerUserControl.TabIndex = 0;
            // 
            // StepFour
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.schedulerUserControl);
            this.Name = "StepFour";
            this.Size = new System.Drawing.Size(512, 321);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Returning false keeps the wizard on this page after the error message and leaves the
        /// stored schedule untouched.
        /// </summary>
        public override bool OnNext()
        {
            if (!schedulerUserControl.ScheduleDateInfo.IsValidSchedule)
            {
                MessageBox.Show(Properties.UserMessages.IncorrectScheduleInfoText(),
                    Properties.UserMessages.IncorrectScheduleInfoCaption(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A new ScheduleInfo is built on each successful Next, replacing any earlier one on
            // the subscription.
            ScheduleInfo si = new ScheduleInfo();
            si.Id = schedulerUserControl.SelectedItem;
            si.ScheduleDateInfo = schedulerUserControl.ScheduleDateInfo;
            si.StartTime = schedulerUserControl.StartTime;
            si.StartDate = schedulerUserControl.StartDate;

            m_wizardData.Subscription.ScheduleInfo = si; 
            return true;
        }
	}

}
