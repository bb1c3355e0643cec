/*
 * Base UserControl for wizard pages. It exposes five wizard events and a public virtual On method
 * for each, which raises the event only when handlers are attached. Pages reach their wizard
 * through the parent form, cast to MainForm.
 */
using System.Windows.Forms;
using System.ComponentModel;
// RegisterItem names the page by the name WizardItem; MainForm.AddPage takes the page itself.
using WizardItem = WizardPage;


/// <summary>
/// Makes SetActive the event the Windows Forms designer wires up when a page is double-clicked.
/// </summary>
[DefaultEvent("SetActive")]
public class WizardPage : UserControl
{
	private IContainer components = null;

	[Category("Wizard")]
	public event CancelEventHandler SetActive;
	[Category("Wizard")]
	public event WizardEventHandler MoveBack;
	[Category("Wizard")]
	public event WizardEventHandler MoveNext;
	[Category("Wizard")]
	public event CancelEventHandler Finishing;
	[Category("Wizard")]
	public event CancelEventHandler Cancelling;

	public virtual void OnSetActive(CancelEventArgs e)
	{
		if (SetActive != null)
		{
			SetActive(this, e);
		}
	}

	public virtual void OnMoveBack(PageEventArgs e)
	{
		if (MoveBack != null)
		{
			MoveBack(this, e);
		}
	}

	public virtual void OnMoveNext(PageEventArgs e)
	{
		if (MoveNext != null)
		{
			MoveNext(this, e);
		}
	}

	public virtual void OnFinishing(CancelEventArgs e)
	{
		if (Finishing != null)
		{
			Finishing(this, e);
		}
	}

	public virtual void OnCancelling(CancelEventArgs e)
	{
		if (Cancelling != null)
		{
			Cancelling(this, e);
		}
	}

	protected MainForm GetParentWizard()
	{
		// The cast throws InvalidCastException for another form type. With no parent form it
		// yields null, and RegisterItem then throws NullReferenceException.
		return (MainForm) ParentForm;
	}

	protected void RegisterItem(WizardItem p)
	{
		GetParentWizard().AddPage(p);
	}


	#region Construction

	public WizardPage()
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if( disposing && (components != null) )
		{
			components.Dispose();
		}
		base.Dispose( disposing );
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	}

	#endregion

}
