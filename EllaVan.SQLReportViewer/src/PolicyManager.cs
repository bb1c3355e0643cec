/*
 * Connects to a Reporting Services 2005 server and validates it, then loads, edits in memory and
 * writes back the policies of one fixed item path. The policies sit in one shared list that
 * LoadPolicies replaces and SavePolicies sends, and static helpers match roles by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.ReportingServices2005;
using EllaVanLib.SRS;

internal sealed class PolicyManager : IDisposable
{
	private bool disposed;

	private static Predicate<Role> cachedRolePredicate;

	private SRS_Util srsUtil = new SRS_Util();

	/// <summary>
	/// Starts empty, so SavePolicies before LoadPolicies submits an empty policy array.
	/// </summary>
	private List<Policy> policies = new List<Policy>();

	public PolicyManager(string serverUrl)
	{
		srsUtil.Connect(serverUrl);
		srsUtil.ValidateServer();
	}

	public void LoadPolicies()
	{
		bool inheritParent = default(bool);
		// The inherit flag is discarded, and the list is replaced wholesale, dropping any unsaved
		// edits.
		policies = new List<Policy>(((ReportingService2005)srsUtil).GetPolicies(StringDecoder.LookupString(-310031368), out inheritParent));
	}

	public void SavePolicies()
	{
		((ReportingService2005)srsUtil).SetPolicies(StringDecoder.LookupString(-310031368), policies.ToArray());
	}

	public List<Policy> GetPolicies2()
	{
		// Returns the live list rather than a copy, so caller edits are what SavePolicies writes.
		return policies;
	}

	public static bool PolicyContainsRole(Policy policy, Role role)
	{
		// Matches by name only, so a different Role instance with the same name counts.
		return HasRoleNamed(policy, role.Name);
	}

	public Role[] GetRoles()
	{
		return ((ReportingService2005)srsUtil).ListRoles(SecurityScopeEnum.All);
	}

	public static Role FindRoleByName(Role[] roles, string roleName)
	{
		if (cachedRolePredicate == null)
		{
			cachedRolePredicate = IsTargetRole;
		}
		// Null entries are skipped, and Array.Find returns null when no name matches.
		return Array.Find(roles, r => r != null && r.Name == roleName);
	}

	public static bool HasRoleNamed(Policy policy, string roleName)
	{
		// A policy with null Roles simply matches nothing.
		if (policy.Roles != null)
		{
			Role[] roles = policy.Roles;
			foreach (Role role in roles)
			{
				if (role.Name == roleName)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void Dispose()
	{
		srsUtil.Dispose();
		Dispose2(true);
		GC.SuppressFinalize(this);
	}

	protected void Dispose2(bool disposing)
	{
		// The flag makes repeated calls to this method release nothing further.
		if (disposing && !disposed)
		{
			srsUtil.Dispose();
			disposed = true;
		}
	}

	~PolicyManager()
	{
		Dispose();
	}

	private static bool IsTargetRole(Role role)
	{
		if (role != null)
		{
			return role.Name == StringDecoder.LookupString(-310023473);
		}
		return false;
	}
}
