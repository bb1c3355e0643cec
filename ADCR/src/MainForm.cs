// Written from its callers (Program.OpenMainForm, WizardPage): the audit wizard's frame, which is
// not in the tree. It shows the pages Program adds, in that order, with Back, Next, Finish and
// Cancel, and raises each page's SetActive, MoveBack, MoveNext, Finishing and Cancelling events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.ADA.Common;

public class MainForm : Form
{
	private readonly List<WizardPage> pages = new List<WizardPage>();
	private readonly List<CTaskInfo> tasks;
	private readonly string domain;
	private readonly bool enableTracing;
	private readonly Panel panelPage = new Panel();
	private readonly Button buttonBack = new Button();
	private readonly Button buttonNext = new Button();
	private readonly Button buttonFinish = new Button();
	private readonly Button buttonCancel = new Button();
	private int current = -1;

	public MainForm(IEnumerable<CTaskInfo> tasks, string domain, bool enableTracing)
	{
		this.tasks = new List<CTaskInfo>(tasks ?? new CTaskInfo[0]);
		this.domain = domain;
		this.enableTracing = enableTracing;

		Text = MessageTexts.GetProductName();
		ClientSize = new Size(560, 400);
		StartPosition = FormStartPosition.CenterScreen;
		panelPage.SetBounds(0, 0, 560, 350);
		panelPage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		Controls.Add(panelPage);
		int x = 560;
		foreach (Button button in new[] { buttonCancel, buttonFinish, buttonNext, buttonBack })
		{
			x -= 90;
			button.SetBounds(x, 362, 80, 26);
			button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add(button);
		}
		buttonBack.Text = "< Back";
		buttonNext.Text = "Next >";
		buttonFinish.Text = "Finish";
		buttonCancel.Text = "Cancel";
		buttonBack.Click += delegate { Move(-1); };
		buttonNext.Click += delegate { Move(1); };
		buttonFinish.Click += OnFinishClick;
		buttonCancel.Click += delegate { Close(); };
		FormClosing += OnClosingWizard;
		Load += delegate { ShowPage(0, 1); };
	}

	public IList<WizardPage> GetPages()
	{
		return pages;
	}

	public void AddPage(WizardPage page)
	{
		pages.Add(page);
	}

	public IList<CTaskInfo> GetTasks()
	{
		return tasks;
	}

	public string GetDomain()
	{
		return domain;
	}

	public bool GetEnableTracing()
	{
		return enableTracing;
	}

	public WizardPage GetPage<T>() where T : WizardPage
	{
		return pages.Find(p => p is T);
	}

	private void Move(int step)
	{
		var e = new PageEventArgs();
		if (step > 0)
			pages[current].OnMoveNext(e);
		else
			pages[current].OnMoveBack(e);
		if (!e.Cancel)
			ShowPage(current + step, step);
	}

	/// <summary>A page whose SetActive handler cancels is skipped in the direction of the move.</summary>
	private void ShowPage(int index, int step)
	{
		for (; index >= 0 && index < pages.Count; index += step)
		{
			WizardPage page = pages[index];
			if (!panelPage.Controls.Contains(page))
			{
				page.Dock = DockStyle.Fill;
				panelPage.Controls.Add(page);
			}
			var e = new CancelEventArgs();
			page.OnSetActive(e);
			if (e.Cancel)
				continue;
			foreach (WizardPage other in pages)
				other.Visible = other == page;
			current = index;
			buttonBack.Enabled = index > 0;
			buttonNext.Enabled = index < pages.Count - 1;
			buttonFinish.Enabled = index == pages.Count - 1;
			return;
		}
	}

	private void OnFinishClick(object sender, EventArgs e)
	{
		var ea = new CancelEventArgs();
		pages[current].OnFinishing(ea);
		if (!ea.Cancel)
		{
			DialogResult = DialogResult.OK;
			FormClosing -= OnClosingWizard;
			Close();
		}
	}

	private void OnClosingWizard(object sender, FormClosingEventArgs e)
	{
		if (current >= 0)
			pages[current].OnCancelling(e);
	}
}
