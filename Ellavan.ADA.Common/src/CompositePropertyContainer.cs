/*
 * Answers ItemName by asking each wrapped container in the given order and returning the first
 * non-empty result, or null when none has one.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;

internal sealed class CompositePropertyContainer : IPropertyContainer
{
	public CompositePropertyContainer(IEnumerable<IPropertyContainer> containers)
	{
		// The sequence is copied once here, so later changes to it are not seen.
		this.containers.AddRange(containers);
	}

	public string ItemName(string name)
	{
		foreach (IPropertyContainer propertyContainer in this.containers)
		{
			string result;
			if (!string.IsNullOrEmpty(result = propertyContainer.ItemName(name)))
			{
				return result;
			}
		}
		return null;
	}

	private List<IPropertyContainer> containers = new List<IPropertyContainer>();
}
