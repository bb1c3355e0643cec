/*
 * Sends receiver health errors both to the log and to health records. Errors that match no item
 * are appended to one shared health data provider. Item errors go to a provider that the context
 * factory returns for each item key. The base class decides which writer gets each error.
 */
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using System.Collections.Generic;
using System;

namespace Ellavan.O365.Spa.DataClassification
{
    public class DcReceiverHealthDataManager : DcReceiverHealthDataManagerBase
    {
        private readonly IHealthDataProvider healthDataProvider;
        private readonly IContextFactory<IHealthDataProvider, HostItemKey> itemHealthDataProviderFactory;

        public DcReceiverHealthDataManager(DcReceiverManager dcReceiverManager, IHealthDataProvider healthDataProvider, IContextFactory<IHealthDataProvider, HostItemKey> itemHealthDataProviderFactory)
            : base(dcReceiverManager, LogManager.GetLogger(LoggerName.Common))
        {
            this.healthDataProvider = healthDataProvider;
            this.itemHealthDataProviderFactory = itemHealthDataProviderFactory;
        }

        protected override void WriteCommonError(ErrorInfo<ErrorTarget> errorInfo)
        {
            logger.Error(errorInfo.LastError);
            // Only the error message goes into the health record; the full exception goes to the
            // log on the line above.
            healthDataProvider.AppendRecord(EventsHelper.ReceiveSensitiveDataCommonError(errorInfo.LastError.Message));
        }

        protected override void WriteItemsError(ErrorInfo<ErrorTarget> errorInfo, IEnumerable<HostItemKey> items)
        {
            foreach (HostItemKey item in items)
            {
                // GetOrCreate is called for each item, so every HostItemKey gets its own record in
                // its own provider.
                IHealthDataProvider healthDataProvider = itemHealthDataProviderFactory.GetOrCreate(item);
                logger.Error(
                    $"An error occured while consuming sensative data for item {item.ItemId}{Environment.NewLine}{errorInfo.LastError.Message}");
                healthDataProvider.AppendRecord(EventsHelper.ReceiveSensitiveDataItemError(item.ItemValue, errorInfo.LastError.Message));
            }
        }
    }
}
