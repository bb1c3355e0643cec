/*
 * Read-only view of a receiver manager for health data: the items-by-ScUrl provider, the current
 * receiver or null, and the applied configuration.
 */
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DcLib.Storage;

namespace Ellavan.O365.Spa.DataClassification
{
	public interface IDcReceiverHealthDataProviderManager
    {
		IItemsByScUrlProvider ItemByScUrlProvider { get; }
		ISpDcReceiver GetDcReceiverIfEnabled();
		IDataClassificationConfiguration GetConfiguration();
	}
}
