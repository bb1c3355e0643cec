/*
 * Answers name-filter queries through native code; a name passes only when the returned status
 * code is zero.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Components;

using Ellavan.Interop.Interfaces.Nla;

sealed class NamePassFilter : ComponentBaseHandleHolder, INameFilter
{
	public NamePassFilter(ComponentBaseHandle handle)
		: base(handle)
	{
	}

	public bool IsPassed(string name)
	{
		Hrx lError = (Hrx)EnvironmentSettingsInterop.NameFilterIsPassed(GetHandle(), name);
		return lError.GetErrorCode() == 0;
	}
}
