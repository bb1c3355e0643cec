/*
 * Turns dotted list entries into type-and-property items; an entry without a dot yields null.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.Lists;

sealed class DottedNameContainer : BaseNameContainer
{
	public DottedNameContainer(IDictionary<string, string> items)
		: base(items)
	{
	}

	protected override ContainerItem Parse(string source)
	{
		ContainerItem result = null;

		// "Order.Total" gives type Order and property Total.
		if (source.Contains("."))
		{
			result = ListsUtils.CreateContainerItem(source, false);
		}

		return result;
	}
}
