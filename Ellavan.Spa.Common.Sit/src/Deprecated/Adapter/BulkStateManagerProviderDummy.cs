/*
 * Hands out a bulk initiator that does nothing. Every call, whatever the reporting settings,
 * returns one shared instance whose InitBulkOperation and Dispose are empty, so disposing it does
 * not affect later callers.
 */
using System;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.StaticReports;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class BulkStateManagerProviderDummy : IBulkStateManagerProvider
    {
        public IBulkInitiator GetBulkInitiator(IReportingSettings reportingSettings)
        {
            return DummyBulkInitiator.GetInstance();
        }

        private sealed class DummyBulkInitiator : IBulkInitiator, IDisposable
        {
            private static readonly DummyBulkInitiator Instance = new DummyBulkInitiator();

            public static DummyBulkInitiator GetInstance()
            {
                return Instance;
            }

            public void InitBulkOperation()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
