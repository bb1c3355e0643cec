// Written from its callers (DatabaseFacade throws it when the access data of an item's tenant is
// already owned by another item; the AIC tasks report it as an item warning with Item and Ex; the
// collect manager logs its Message; DatabaseFacade gathers it with the other AicItemExceptions):
// an item whose tenant is uploaded under another item.
using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.AIC
{
	internal class ItemWithExistingTenantException : AicItemException
	{
		public ItemWithExistingTenantException(HostItemKey item)
			: base(item, string.Format("The tenant of item '{0}' is already uploaded under another item.", item?.ItemId))
		{
		}

		/// <summary>The warning itself (the message form of AicItemException keeps no inner exception).</summary>
		public new Exception Ex => this;
	}
}
