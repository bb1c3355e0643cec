/*
 * Holds a list of domain controller entries; it is the unit saved to and loaded from the
 * per-domain cache store.
 */
using System.Collections.Generic;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Configurations
{
	public class DomainControllerEntries
	{
		public List<DomainControllerEntry> DomainControllers
		{
			get { return this.domainControllers; }
			set { this.domainControllers = value; }
		}

		private List<DomainControllerEntry> domainControllers;
	}
}
