/*
 * Supplies DcReceiverFactoryBase with the SIT loggers and two storage locations: an IXDEVO storage
 * path computed for this factory's managed object on every read, and a SQLite temp path that
 * depends only on product info.
 */
using Ellavan.O365.Spa.Core;
using Common.Logging;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common.Core;

namespace Ellavan.O365.Spa.DataClassification
{
	public class SitDcReceiverFactory : DcReceiverFactoryBase
	{
		public SitDcReceiverFactory(string managedObject)
			: base(managedObject, LogManager.GetLogger(LoggerName.Sit), LogManager.GetLogger(LoggerName.SitClassification))
		{
		}

		protected override string ContainerSensitiveDataStoragePath
		{
			get
			{
				var productInfo = ProductInfo.Get();
				// Storage is per managed object, so each manager's receiver uses its own IXDEVO
				// storage path.
				var path = ProductConfigurationHelper.GetSitContainerIxdevoStoragePath(productInfo, this.managedObject);
				return path;
			}
		}
		protected override string SqliteTempPath => ProductConfigurationHelper.GetSitSQLLiteTempPath(ProductInfo.Get());
	}
}
