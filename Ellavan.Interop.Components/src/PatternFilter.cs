/*
 * Forwards a rule node and a strictness flag to native pattern-filter code through the held
 * component handle; no rules are kept on the managed side.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Components;

using Ellavan.Interop.Interfaces.Nla;

sealed class PatternFilter : ComponentBaseHandleHolder, IPatternFilter
{
	public PatternFilter(ComponentBaseHandle handle)
		: base(handle)
	{
	}

	public void SetRules(IACNode rules, bool strictRule)
	{
		_ = (Hrx)EnvironmentSettingsInterop.PatternFilterSetRules(GetHandle(), NodeUtils.GetHandle(rules), strictRule);
	}
}
