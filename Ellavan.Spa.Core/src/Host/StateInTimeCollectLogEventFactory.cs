// Written from its caller (171 ServiceHostProxy, which hands it to 147's collect-status storage): the state-in-time collect events of an instance, the item collect events of HostEventsHelper, each left out when the instance's excluded event ids name it.
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    public class StateInTimeCollectLogEventFactory : IStateInTimeCollectLogEventFactory
    {
        private readonly HashSet<int> excludedEventLogIds;

        public StateInTimeCollectLogEventFactory(IEnumerable<int> excludedEventLogIds)
        {
            this.excludedEventLogIds = new HashSet<int>(excludedEventLogIds ?? Enumerable.Empty<int>());
        }

        public bool IsCollectErrorOmitted => excludedEventLogIds.Contains(GetCollectError(null).Id);

        public bool IsCollectFatalErrorOmitted => excludedEventLogIds.Contains(GetCollectFailed(null).Id);

        public bool IsCollectWarningOmmited => excludedEventLogIds.Contains(GetCollectWarning(null).Id);

        public LogEventInfo GetCollectError(string error) => HostEventsHelper.GetSitItemCollectError(error);

        public LogEventInfo GetCollectFailed(string error) => HostEventsHelper.GetSitItemCollectFailed(error);

        public LogEventInfo GetCollectWarning(string warning) => HostEventsHelper.GetSitItemCollectWarning(warning);
    }
}
