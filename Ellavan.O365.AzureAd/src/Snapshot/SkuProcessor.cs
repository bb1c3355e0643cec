/*
 * Cuts each SKU ObjectId that contains an underscore down to its second underscore-separated part,
 * so "a_b_c" becomes "b"; no item is rejected.
 */
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class SkuProcessor : Processor<ISubscribedSku>
	{
		protected override bool ProcessCore(ISubscribedSku item)
		{
			if (item.ObjectId.Contains('_'))
			{
				item.ObjectId = item.ObjectId.Split('_')[1];
			}

			return true;
		}
	}
}
