// Written from their caller (ADCR.RestoreWizard.Wizard): the restore wizard's page base, its seven
// pages, the steps NavigateTo takes and the button mask ApplyButtonState reads; not in the tree. The
// pages are in their plainest working form: each shows what it collects and hands it to the wizard's
// setters when it is left by Next.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Ellavan.ADA.Common;

namespace ADCR.RestoreWizard
{
    /// <summary>The page indexes in the order Wizard.InitializePages adds them.</summary>
    public enum NavigationStep
    {
        Welcome = 0,
        SnapshotSelection = 1,
        DateRange = 2,
        ServerSelection = 3,
        TaskSelection = 4,
        Confirmation = 5,
        Progress = 6,
    }

    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4,
        Cancel = 8,
    }

    /// <summary>
    /// Base of the restore wizard's pages; the wizard raises each event through its Internal method.
    /// </summary>
    public class WizardPage2 : UserControl
    {
        public event CancelEventHandler Activating;
        public event NavigatingEventHandler Next;
        public event NavigatingEventHandler Back;
        public event CancelEventHandler Finishing;
        public event CancelEventHandler Closing;

        protected WizardPage2(string title)
        {
            Name = GetType().Name;
            Size = new System.Drawing.Size(800, 560);
            Controls.Add(new Label { Text = title, Left = 240, Top = 12, Width = 500, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
        }

        protected Wizard GetWizard()
        {
            return (Wizard)ParentForm;
        }

        protected T AddControl<T>(string label, T control, int row) where T : Control
        {
            Controls.Add(new Label { Text = label, Left = 240, Top = 50 + row * 30, Width = 150 });
            control.SetBounds(400, 47 + row * 30, 340, control is ListBox ? 160 : 22);
            Controls.Add(control);
            return control;
        }

        protected virtual void OnActivating(CancelEventArgs e)
        {
            if (Activating != null)
            {
                Activating(this, e);
            }
        }

        protected virtual void OnNext(PageNavigationEventArgs e)
        {
            if (Next != null)
            {
                Next(this, e);
            }
        }

        protected virtual void OnBack(PageNavigationEventArgs e)
        {
            if (Back != null)
            {
                Back(this, e);
            }
        }

        protected virtual void OnFinish(CancelEventArgs e)
        {
            if (Finishing != null)
            {
                Finishing(this, e);
            }
        }

        public void OnActivatingInternal(CancelEventArgs e)
        {
            OnActivating(e);
        }

        public void OnNextInternal(PageNavigationEventArgs e)
        {
            OnNext(e);
        }

        public void OnBackInternal(PageNavigationEventArgs e)
        {
            OnBack(e);
        }

        public void OnFinishInternal(CancelEventArgs e)
        {
            OnFinish(e);
        }

        public void ForwardClosing(CancelEventArgs e)
        {
            if (Closing != null)
            {
                Closing(this, e);
            }
        }
    }

    public class WelcomePage : WizardPage2
    {
        public WelcomePage() : base("Restore")
        {
            Controls.Add(new Label { Text = "This wizard restores Active Directory objects.", Left = 240, Top = 50, Width = 500 });
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            GetWizard().ApplyButtonState(WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }
    }

    public class SnapshotSelectionPage : WizardPage2
    {
        public readonly RadioButton SnapshotsButton = new RadioButton { Text = "Restore from snapshots", Checked = true };
        public readonly RadioButton TombstonesButton = new RadioButton { Text = "Restore deleted objects" };
        public readonly ListBox DateList = new ListBox();

        public SnapshotSelectionPage() : base("Restore source")
        {
            AddControl("Source:", SnapshotsButton, 0);
            AddControl("", TombstonesButton, 1);
            AddControl("Date:", DateList, 2);
            SnapshotsButton.CheckedChanged += delegate { FillDates(); };
        }

        private void FillDates()
        {
            ArrayList dates = SnapshotsButton.Checked ? GetWizard().GetSnapshotList() : GetWizard().GetTombstoneList();
            DateList.Items.Clear();
            if (dates != null)
            {
                DateList.Items.AddRange(dates.ToArray());
            }
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            FillDates();
            GetWizard().ApplyButtonState(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }

        protected override void OnNext(PageNavigationEventArgs e)
        {
            Wizard wizard = GetWizard();
            bool snapshots = SnapshotsButton.Checked;
            wizard.SetRestoreMode(snapshots ? RestoreMode.RestoreFromSnapshots : RestoreMode.RestoreFromTombstone);
            wizard.SetUseSnapshots(snapshots);
            wizard.SetUseTombstones(!snapshots);
            if (DateList.SelectedItem is DateTime)
            {
                if (snapshots)
                {
                    wizard.SetSnapshotDate((DateTime)DateList.SelectedItem);
                }
                else
                {
                    wizard.SetTombstoneDate((DateTime)DateList.SelectedItem);
                }
            }
            base.OnNext(e);
        }
    }

    public class DateRangePage : WizardPage2
    {
        public readonly DateTimePicker StartPicker = new DateTimePicker();
        public readonly DateTimePicker EndPicker = new DateTimePicker();

        public DateRangePage() : base("Period")
        {
            AddControl("From:", StartPicker, 0);
            AddControl("To:", EndPicker, 1);
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            GetWizard().ApplyButtonState(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }

        protected override void OnNext(PageNavigationEventArgs e)
        {
            GetWizard().SetPeriodStart(StartPicker.Value);
            GetWizard().SetPeriodEnd(EndPicker.Value);
            base.OnNext(e);
        }
    }

    public class ServerSelectionPage : WizardPage2
    {
        public readonly TextBox ServerBox = new TextBox();
        public readonly TextBox DomainBox = new TextBox();

        public ServerSelectionPage() : base("Server")
        {
            AddControl("Domain controller:", ServerBox, 0);
            AddControl("Domain:", DomainBox, 1);
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            if (ServerBox.Text.Length == 0)
            {
                ServerBox.Text = GetWizard().GetServerName() ?? string.Empty;
            }
            if (DomainBox.Text.Length == 0)
            {
                DomainBox.Text = GetWizard().GetDomainName() ?? string.Empty;
            }
            GetWizard().ApplyButtonState(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }

        protected override void OnNext(PageNavigationEventArgs e)
        {
            GetWizard().SetServerName(ServerBox.Text);
            GetWizard().SetDomainName(DomainBox.Text);
            base.OnNext(e);
        }
    }

    public class TaskSelectionPage : WizardPage2
    {
        public readonly ListBox TaskList = new ListBox { DisplayMember = "DomainName" };

        public TaskSelectionPage() : base("Audited domain")
        {
            AddControl("Domain:", TaskList, 0);
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            TaskList.Items.Clear();
            if (GetWizard().GetTasks() != null)
            {
                foreach (CTaskInfo task in GetWizard().GetTasks())
                {
                    TaskList.Items.Add(task);
                }
            }
            GetWizard().ApplyButtonState(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }

        protected override void OnNext(PageNavigationEventArgs e)
        {
            GetWizard().SetSelectedTask(TaskList.SelectedItem as CTaskInfo);
            GetWizard().SetHasTaskSelected(TaskList.SelectedItem != null);
            base.OnNext(e);
        }
    }

    public class ConfirmationPage : WizardPage2
    {
        public readonly TextBox ReviewBox = new TextBox { Multiline = true, ReadOnly = true };
        public readonly CheckBox ConfirmBox = new CheckBox { Text = "Restore the selected objects" };

        public ConfirmationPage() : base("Confirmation")
        {
            AddControl("Settings:", ReviewBox, 0).Height = 160;
            AddControl("", ConfirmBox, 6);
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            Wizard wizard = GetWizard();
            ReviewBox.Lines = new[]
            {
                "Source: " + wizard.GetRestoreMode(),
                "Period: " + wizard.GetPeriodStart() + " - " + wizard.GetPeriodEnd(),
                "Domain controller: " + wizard.GetServerName(),
                "Domain: " + wizard.GetDomainName(),
            };
            wizard.ApplyButtonState(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            base.OnActivating(e);
        }

        protected override void OnNext(PageNavigationEventArgs e)
        {
            GetWizard().SetIsConfirmed(ConfirmBox.Checked);
            base.OnNext(e);
        }
    }

    public class ProgressPage : WizardPage2
    {
        public readonly Label StatusLabel = new Label();

        public ProgressPage() : base("Progress")
        {
            AddControl("Status:", StatusLabel, 0);
        }

        protected override void OnActivating(CancelEventArgs e)
        {
            StatusLabel.Text = Wizard.StatusMessage ?? string.Empty;
            GetWizard().ApplyButtonState(WizardButtons.Back | WizardButtons.Finish | WizardButtons.Cancel);
            base.OnActivating(e);
        }
    }
}
