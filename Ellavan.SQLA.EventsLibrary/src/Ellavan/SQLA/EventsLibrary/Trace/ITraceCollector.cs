/*
 * An event collector that takes trace registrations, each a server with its event processor and
 * connection factory, and reads traces through ReadTraces.
 */
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.DatabaseManagment;

namespace Ellavan.SQLA.EventsLibrary.Trace {
    public interface ITraceCollector : IEventCollector {
        void RegisterTrace(IServer serverName, IEventProcessor eventProcessor, ConnectionFactory connectionFactory);
        void ReadTraces();
    }
}
