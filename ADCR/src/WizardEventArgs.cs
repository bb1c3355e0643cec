// Written from their callers (WizardPage's events, WizardContracts.cs's handlers): the arguments the
// wizard pages get when they are left; not in the tree.
using System;
using System.ComponentModel;

/// <summary>A page is being left; a handler may cancel the move.</summary>
public class PageEventArgs : CancelEventArgs
{
}

/// <summary>Navigation to the page of the given name; a handler may cancel it.</summary>
public class PageNavigationEventArgs : PageEventArgs
{
	private string pageName;

	public string GetPageName()
	{
		return pageName;
	}

	public void SetPageName(string name)
	{
		pageName = name;
	}
}

public class StepChangeEventArgs<T> : EventArgs
{
}
