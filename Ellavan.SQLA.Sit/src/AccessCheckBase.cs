/*
 * Abstract base for access checks that hold a name and return the ACL entries for a scope, item
 * and target; CombineAccess ORs together the trimmed permission bits of each named permission.
 */
using System.Collections.Generic;

internal abstract class AccessCheckBase
{
	private readonly string fallbackName;

	private readonly string name;

	public abstract ICollection<AclEntry> QueryRules(int scopeId, int itemId, SecurableTarget target, TargetSet targets);

	protected AccessCheckBase(string name)
	{
		this.name = name;
	}

	public string GetFallbackName()
	{
		return fallbackName;
	}

	public string GetName()
	{
		return name;
	}

	public static BitSet CombineAccess(SecurableTarget target, ICollection<string> permissions, TargetSet targets)
	{
		string text = null;
		BitSet access = BitSet.Empty;
		foreach (string item in permissions)
		{
			text = item;
			// An empty permission collection skips the loop, so the result stays BitSet.Empty.
			access |= targets.GetTrimmedPermission(target, text);
		}
		return access;
	}
}
