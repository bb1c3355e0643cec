/*
 * Wraps a native component handle as an IAutoauditController; all of its behaviour comes from
 * ComponentBaseHandleHolder.
 */
using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Components;

using Ellavan.Interop.Interfaces.Nla;

sealed class AutoauditController : ComponentBaseHandleHolder, IAutoauditController
{
	public AutoauditController(ComponentBaseHandle handle)
		: base(handle)
	{
	}
}
