/*
 * Copies each detail of an AD change into its read-write property table, except properties the
 * omit container lists for the change's object type, and adds a few derived entries to the object
 * property table. The container is either passed in or loaded from the domain name.
 */
using System;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Utils;

internal sealed class OmitFilter
{
	/// <summary>With the domain's omit-store list (BaseCmdletProcessor, AlertDump).</summary>
	public OmitFilter(string domainName)
		: this(LoadOmitContainer(domainName))
	{
	}

	public OmitFilter(IOmitContainer omitContainer)
	{
		this.omitContainer = omitContainer;
	}

	public void ApplyOmitFilter(ADChangeElem change)
	{
		// Rename changes keep their details untouched and get neither copied nor derived
		// properties.
		if (change.ctChangeType == ChangeType.Rename)
		{
			return;
		}
		foreach (ADChangeDetails details in change.arrDetails)
		{
			// Derived entries are added before the omit check, so they appear even when the
			// property itself is left out.
			OmitFilter.AddDerivedProperties(change, details);
			// Properties listed as omitted for this object type are left out; with no
			// container, all are copied.
			if (this.omitContainer == null || !this.omitContainer.Contains(change.strObjectType, details.strPropName))
			{
				ADProp property = new ADProp(details.strPropName, CharacterEscaper.UnescapeString(details.strNewVal));
				change.htRWObjProps[details.strPropName] = property;
			}
		}
		// The details are consumed here: a second call on the same change finds nothing to copy.
		change.arrDetails.Clear();
	}

	private static IOmitContainer LoadOmitContainer(string path)
	{
		ListContainersLoader listContainersLoader = new ListContainersLoader(path, null);
		return listContainersLoader.OmitStoreList();
	}

	private static void AddDerivedProperties(ADChangeElem change, ADChangeDetails details)
	{
		if (details.strNewVal == null)
		{
			return;
		}
		if (string.Equals(change.strObjectType, ResourceStrings.GetString(-1403016126), StringComparison.OrdinalIgnoreCase))
		{
			if (details.strPropName == ResourceStrings.GetString(-1403025223) || details.strPropName == ResourceStrings.GetString(-1403019673))
			{
				// Exact match against two pairs: 268435456 or 536870912 gives the first derived
				// value, 268435457 or 536870913 the second, and any other number adds nothing. A
				// non-numeric value makes Convert.ToInt32 throw FormatException.
				if (Convert.ToInt32(details.strNewVal) == 268435456 || Convert.ToInt32(details.strNewVal) == 536870912)
				{
					change.htObjProps.Add(ResourceStrings.GetString(-1403020237), ResourceStrings.GetString(-1403019837));
				}
				else if (Convert.ToInt32(details.strNewVal) == 268435457 || Convert.ToInt32(details.strNewVal) == 536870913)
				{
					change.htObjProps.Add(ResourceStrings.GetString(-1403020237), ResourceStrings.GetString(-1403019822));
				}
			}
			if (details.strPropName == ResourceStrings.GetString(-1403023991) || details.strPropName == ResourceStrings.GetString(-1402998114))
			{
				// Bits are tested in the order 2, 4, 8 and only the first set bit counts. For
				// example, 6 has bits 2 and 4 set and yields only the first value, 8 yields the
				// third, and 1 yields none.
				if ((Convert.ToInt32(details.strNewVal) & 2) == 2)
				{
					change.htObjProps.Add(ResourceStrings.GetString(-1403019807), ResourceStrings.GetString(-1403019890));
				}
				else if ((Convert.ToInt32(details.strNewVal) & 4) == 4)
				{
					change.htObjProps.Add(ResourceStrings.GetString(-1403019807), ResourceStrings.GetString(-1403019901));
				}
				else if ((Convert.ToInt32(details.strNewVal) & 8) == 8)
				{
					change.htObjProps.Add(ResourceStrings.GetString(-1403019807), ResourceStrings.GetString(-1403019858));
				}
			}
		}
		if (string.Equals(change.strObjectType, ResourceStrings.GetString(-1403016113), StringComparison.OrdinalIgnoreCase) || string.Equals(change.strObjectType, ResourceStrings.GetString(-1403019842), StringComparison.OrdinalIgnoreCase))
		{
			if (string.Equals(details.strPropName, ResourceStrings.GetString(-1403015926), StringComparison.OrdinalIgnoreCase))
			{
				// For these two object types, the new value is copied as is under the same
				// property name.
				change.htObjProps.Add(ResourceStrings.GetString(-1403015926), details.strNewVal);
			}
		}
	}

	private readonly IOmitContainer omitContainer;
}
