/*
 * Holds a forest and a string-keyed table of domain objects, which starts empty; the getters
 * return the stored references themselves, so changing the returned dictionary changes this
 * context.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.ADA.Common.Configurations;

internal sealed class ForestContext
{
	public ForestContext(Forest forest)
	{
		this.forest = forest;
	}

	public Forest GetForest()
	{
		return this.forest;
	}

	public void SetForest(Forest forest)
	{
		this.forest = forest;
	}

	public Dictionary<string, DomainObject> GetDomainObjects()
	{
		return this.domainObjects;
	}

	public void SetDomainObjects(Dictionary<string, DomainObject> domainObjects)
	{
		this.domainObjects = domainObjects;
	}

	protected Forest forest;

	protected Dictionary<string, DomainObject> domainObjects = new Dictionary<string, DomainObject>();
}
