using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Security;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke bindings to the native environment-settings manager and its filters. Every entry point
/// uses StdCall and passes strings as UTF-16 because of CharSet.Unicode. Each one returns an int
/// status code, so callers should check that status before trusting any out handle.
/// </summary>
internal static class EnvironmentSettingsInterop
{
	/// <summary>Return a controller which affects autoauditing only for user-defined set of machines</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_GetAutoauditController", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int GetAutoauditController([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [InAttribute] ACNodeHandle machines, [InAttribute] ComponentBaseHandle source, [Out] out ComponentBaseHandle controller);

	/// <summary>
	/// Returns only the status code and has no out parameter. The effect on the domain audit
	/// policies for the given node happens entirely on the native side.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_AdjustDomainAuditPolicies", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int AdjustDomainAuditPolicies([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ComponentBaseHandle source, [InAttribute] ACNodeHandle node);

	/// <summary>Return a collection of createdautoauditor changes for specified node</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_GetAutoauditChanges", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int GetAutoauditChanges([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ComponentBaseHandle source, [InAttribute] ACNodeHandle node, [Out] out ACNodeHandle changes);

	/// <summary>Apply autoauditor adjustments prepared by method GetAutoauditChanges to DC</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_ApplyAutoauditChanges", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int ApplyAutoauditChanges([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ComponentBaseHandle source, [InAttribute] ACNodeHandle changes);

	/// <summary>
	/// The controller list comes back through an out handle, so the caller becomes responsible for
	/// that handle. It should be read only after the returned status shows success.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_GetDomainControllersList", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int GetDomainControllersList([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [InAttribute] ComponentBaseHandle source, [Out] out ACNodeHandle controllers);

	/// <summary>
	/// Unlike the neighbouring calls, this one takes no source handle. Only the manager, the
	/// optional token and the node decide what is checked.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_CheckAuditPolicies", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int CheckAuditPolicies([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ACNodeHandle node, [Out] out ACNodeHandle result);

	/// <summary>Check whether a machine is assigned to the DC's omit list</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_IOmitListFilter_IsOmmittedByName", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int IsOmmittedByName([InAttribute] ComponentBaseHandle filter, [Optional, InAttribute] SecurityToken token, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [Out] out bool omitted);

	/// <summary>
	/// The method executes gpupdate.exe instances on machines, that were
	/// assigned to the pointed DC. Returs the machines list as an AC node.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_RunGPUpdate", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int RunGPUpdate([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ACNodeHandle node, [In] bool force, [Out] out ACNodeHandle machines);

	/// <summary>
	/// The method executes gpupdate.exe instances on machines, that were
	/// assigned to the DCs in nodes array Returs the machines list as an AC node.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_RunGPUpdateForAll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int RunGPUpdateForAll([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [InAttribute] ACNodeHandle nodes, [InAttribute] ComponentBaseHandle source, [Out] out ACNodeHandle machines);

	/// <summary>Calls firewall update procedure on a host using RPC and policies.</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INLAEnvironmentSettingsManager_UpdateFirewallRules", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int UpdateFirewallRules([InAttribute] ComponentBaseHandle manager, [Optional, InAttribute] SecurityToken token, [In, MarshalAs(UnmanagedType.LPWStr)] string host);

	/// <summary>Specifies if a node name is passed by filters rules</summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_INameFilter_IsPassed", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int NameFilterIsPassed([InAttribute] ComponentBaseHandle filter, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

	/// <summary>
	/// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL rather than a 1-byte value, so
	/// the native signature must expect that size.
	/// </summary>
	[DllImport("InteropAPI.dll", EntryPoint = "NLA_IPatternFilter_SetRules", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern int PatternFilterSetRules([InAttribute] ComponentBaseHandle filter, [InAttribute] ACNodeHandle rules, [In, MarshalAs(UnmanagedType.Bool)] bool value);
}
