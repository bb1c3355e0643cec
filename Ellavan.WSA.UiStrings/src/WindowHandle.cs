/*
 * Wraps a raw window handle so APIs that need an IWin32Window owner accept it.
 */
using System;
using System.Windows.Forms;

public sealed class WindowHandle : IWin32Window
{
	private readonly IntPtr handle;

	public WindowHandle(IntPtr windowHandle)
	{
		handle = windowHandle;
	}

	public IntPtr Handle => handle;
}
