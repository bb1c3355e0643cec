/*
 * Drives native environment-settings operations for autoaudit, domain audit policies, group policy
 * updates, firewall rules and domain controller lookup. Most methods put the domain list into a
 * temporary node under a resource-resolved attribute name. They pass that node's handle to native
 * code along with the holder's handle and the caller's security token, then dispose the node once
 * the call returns. Optional filters are read through their ComponentBaseHandleHolder base; when
 * none is given, a zero handle created with false as its second argument is passed instead. Result
 * nodes from native code are wrapped by ACNodeFactory.MakeNodeWrap, and the autoaudit methods read
 * the controller's handle through the same base class.
 */
using System;

using Ellavan.Interop.Security;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Components;

using Ellavan.Interop.Interfaces.Nla;

sealed class NlaEnvironmentSettings : ComponentBaseHandleHolder, INLAEnvironmentSettingsManager
{
	public NlaEnvironmentSettings(ComponentBaseHandle handle)
		: base(handle)
	{
	}

	public IAutoauditController GetAutoauditController(SecurityToken lpSecurityToken, string sQueryingObject, string[] domains, INameFilter objFilter)
	{
		// objFilter must derive from ComponentBaseHandleHolder, because its handle is read through
		// that cast.
		ComponentBaseHandle handle = new ComponentBaseHandle(IntPtr.Zero, false);
		if (objFilter != null)
			handle = (objFilter as ComponentBaseHandleHolder).GetHandle();

		ComponentBaseHandle outVar_p;
		// The parameter node takes sQueryingObject as its name, and the same string is also passed
		// to the native call on its own.
		using (IACNode lParams = ACNodeFactory.CreateNode(sQueryingObject))
		{
			lParams.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			_ = (Hrx)EnvironmentSettingsInterop.GetAutoauditController(GetHandle(), lpSecurityToken, sQueryingObject, NodeUtils.GetHandle(lParams), handle, out outVar_p);
		}

		// The controller duplicates outVar_p in its constructor and owns that duplicate.
		return new AutoauditController(outVar_p);
	}

	public void AdjustDomainAuditPolicies(SecurityToken lpSecurityToken, IAutoauditController autoauditController, string[] domains)
	{
		using (IACNode lParams = ACNodeFactory.CreateNode(string.Empty))
		{
			lParams.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			// autoauditController must derive from ComponentBaseHandleHolder, just as the filters
			// must.
			_ = (Hrx)EnvironmentSettingsInterop.AdjustDomainAuditPolicies(GetHandle(), lpSecurityToken, (autoauditController as ComponentBaseHandleHolder).GetHandle(), NodeUtils.GetHandle(lParams));
		}
	}

	public IACNode GetAutoauditChanges(SecurityToken lpSecurityToken, IAutoauditController autoauditController, string[] domains)
	{
		ACNodeHandle outVar_p;
		using (IACNode lParams = ACNodeFactory.CreateNode(string.Empty))
		{
			lParams.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			_ = (Hrx)EnvironmentSettingsInterop.GetAutoauditChanges(GetHandle(), lpSecurityToken, (autoauditController as ComponentBaseHandleHolder).GetHandle(), NodeUtils.GetHandle(lParams), out outVar_p);
		}

		return ACNodeFactory.MakeNodeWrap(outVar_p, true);
	}

	public void ApplyAutoauditChanges(SecurityToken lpSecurityToken, IAutoauditController autoauditController, IACNode changeList)
	{
		// changeList is passed by handle and stays with the caller; unlike the other autoaudit
		// methods, no domain node is built here.
		_ = (Hrx)EnvironmentSettingsInterop.ApplyAutoauditChanges(GetHandle(), lpSecurityToken, (autoauditController as ComponentBaseHandleHolder).GetHandle(), NodeUtils.GetHandle(changeList));
	}

	public IACNode RunGPUpdateForAll(SecurityToken lpSecurityToken, string[] domains, INameFilter ouFilter)
	{
		ComponentBaseHandle handle = new ComponentBaseHandle(IntPtr.Zero, false);
		if (ouFilter != null)
			handle = (ouFilter as ComponentBaseHandleHolder).GetHandle();

		ACNodeHandle outVar_p;
		using (var domainsNode = ACNodeFactory.CreateNode(string.Empty))
		{
			domainsNode.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			_ = (Hrx)EnvironmentSettingsInterop.RunGPUpdateForAll(GetHandle(), lpSecurityToken, NodeUtils.GetHandle(domainsNode), handle, out outVar_p);
		}

		return ACNodeFactory.MakeNodeWrap(outVar_p, true);
	}
	
	public void UpdateFirewallRules(SecurityToken lpSecurityToken, string domain, out bool isAccessDenied)
	{
		Hrx lError = (Hrx)EnvironmentSettingsInterop.UpdateFirewallRules(GetHandle(), lpSecurityToken, domain);
		// Only status 295719 sets isAccessDenied; every other status, whether success or failure,
		// leaves it false after the conversion to Hrx.
		isAccessDenied = lError.ErrorCode == 295719;
	}
	
	public string[] GetDomainControllersList(SecurityToken lpSecurityToken, string domain, INameFilter selectionFilter)
	{
		ComponentBaseHandle handle = new ComponentBaseHandle(IntPtr.Zero, false);
		if (selectionFilter != null)
			handle = (selectionFilter as ComponentBaseHandleHolder).GetHandle();

		ACNodeHandle outVar_p;
		_ = (Hrx)EnvironmentSettingsInterop.GetDomainControllersList(GetHandle(), lpSecurityToken, domain, handle, out outVar_p);

		// The result node is disposed as soon as its multi-valued attribute has been read, under
		// the same resource id used for domain lists elsewhere.
		using (IACNode list = ACNodeFactory.MakeNodeWrap(outVar_p, true))
		{
			return list.GetAttributeMVString(StringResources.Resolve(915992086));
		}
	}

	public IACNode CheckAuditPolicies(SecurityToken lpSecurityToken, string[] domains)
	{
		ACNodeHandle outVar_p;
		using (IACNode lParams = ACNodeFactory.CreateNode(string.Empty))
		{
			lParams.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			_ = (Hrx)EnvironmentSettingsInterop.CheckAuditPolicies(GetHandle(), lpSecurityToken, NodeUtils.GetHandle(lParams), out outVar_p);
		}

		return ACNodeFactory.MakeNodeWrap(outVar_p, true);
	}

	public IACNode RunGPUpdate(SecurityToken lpSecurityToken, string[] domains, bool is_localhost)
	{
		ACNodeHandle outVar_p;
		using (IACNode lParams = ACNodeFactory.CreateNode(string.Empty))
		{
			lParams.SetAttribute(StringResources.Resolve(915992086), (string[])domains);
			// is_localhost is passed to native code unchanged.
			_ = (Hrx)EnvironmentSettingsInterop.RunGPUpdate(GetHandle(), lpSecurityToken, NodeUtils.GetHandle(lParams), is_localhost, out outVar_p);
		}

		return ACNodeFactory.MakeNodeWrap(outVar_p, true);
	}
}
