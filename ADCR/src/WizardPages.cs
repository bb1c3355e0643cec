// The audit wizard's pages (Program.OpenMainForm adds them; not in the tree), in their plainest
// working form: each shows what it collects, and the review page lists it before Finish.
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public class WizardTitledPage : WizardPage
{
	protected WizardTitledPage(string title)
	{
		Controls.Add(new Label { Text = title, Left = 12, Top = 12, Width = 500, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
	}

	protected T AddControl<T>(string label, T control, int row) where T : Control
	{
		Controls.Add(new Label { Text = label, Left = 12, Top = 50 + row * 30, Width = 150 });
		control.SetBounds(170, 47 + row * 30, 340, control is ListBox ? 160 : 22);
		Controls.Add(control);
		return control;
	}
}

public class ConnectionPage : WizardTitledPage
{
	public readonly TextBox DomainBox = new TextBox();

	public ConnectionPage() : base("Connection")
	{
		AddControl("Domain:", DomainBox, 0);
	}

	public override void OnSetActive(CancelEventArgs e)
	{
		if (DomainBox.Text.Length == 0)
			DomainBox.Text = GetParentWizard().GetDomain() ?? string.Empty;
		base.OnSetActive(e);
	}
}

public class ScopePage : WizardTitledPage
{
	public readonly CheckedListBox TaskList = new CheckedListBox();

	public ScopePage() : base("Scope")
	{
		AddControl("Audited domains:", TaskList, 0);
	}

	public override void OnSetActive(CancelEventArgs e)
	{
		if (TaskList.Items.Count == 0)
			foreach (var task in GetParentWizard().GetTasks())
				TaskList.Items.Add(task.DomainName, true);
		base.OnSetActive(e);
	}
}

public class OptionsPage : WizardTitledPage
{
	public readonly CheckBox TracingBox = new CheckBox();

	public OptionsPage() : base("Options")
	{
		AddControl("Enable tracing:", TracingBox, 0);
	}

	public override void OnSetActive(CancelEventArgs e)
	{
		if (!Created)
			TracingBox.Checked = GetParentWizard().GetEnableTracing();
		base.OnSetActive(e);
	}
}

public class CredentialsPage : WizardTitledPage
{
	public readonly TextBox UserBox = new TextBox();
	public readonly TextBox PasswordBox = new TextBox { UseSystemPasswordChar = true };

	public CredentialsPage() : base("Credentials")
	{
		AddControl("User name:", UserBox, 0);
		AddControl("Password:", PasswordBox, 1);
	}
}

public class ReviewPage : WizardTitledPage
{
	public readonly TextBox ReviewBox = new TextBox { Multiline = true, ReadOnly = true };

	public ReviewPage() : base("Review")
	{
		AddControl("Settings:", ReviewBox, 0).Height = 160;
	}

	public override void OnSetActive(CancelEventArgs e)
	{
		MainForm wizard = GetParentWizard();
		var connection = (ConnectionPage)wizard.GetPage<ConnectionPage>();
		var scope = (ScopePage)wizard.GetPage<ScopePage>();
		var credentials = (CredentialsPage)wizard.GetPage<CredentialsPage>();
		ReviewBox.Lines = new[]
		{
			"Domain: " + connection?.DomainBox.Text,
			"Audited domains: " + (scope == null ? "" : string.Join(", ", scope.TaskList.CheckedItems.Cast<object>())),
			"User name: " + credentials?.UserBox.Text,
		};
		base.OnSetActive(e);
	}
}

public class SummaryPage : WizardTitledPage
{
	public SummaryPage() : base("Summary")
	{
		Controls.Add(new Label { Text = "Click Finish to close the wizard.", Left = 12, Top = 50, Width = 500 });
	}
}
