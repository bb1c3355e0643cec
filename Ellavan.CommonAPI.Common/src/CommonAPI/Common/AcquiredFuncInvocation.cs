/*
 * Brackets a scope: the acquire action runs during construction and the release action runs on
 * Dispose, so a using block pairs them.
 */
namespace Ellavan.CommonAPI.Common;

using System;

public class AcquiredFuncInvocation : IDisposable
{
	private Action _acquireAction;

	private Action _releaseAction;

	public AcquiredFuncInvocation(Action initializeFunc, Action releaseFunc)
	{
		this.AcquireAction = initializeFunc;
		this.ReleaseAction = releaseFunc;
		// If the acquire action throws, no instance is returned, so the release action never runs.
		this.AcquireAction();
	}

	public void Dispose()
	{
		this.ReleaseAction();
	}

	private Action AcquireAction
	{
		get { return _acquireAction; }
		set { _acquireAction = value; }
	}

	private Action ReleaseAction
	{
		get { return _releaseAction; }
		set { _releaseAction = value; }
	}
}
