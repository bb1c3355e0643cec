// The rest of the partial class EventLogWriter (EventLogWriter.cs), missing from the tree.
// AddMessageParameters is declared as the class's partial-method hook: no part in the tree
// implements it, so the call compiles to nothing and the event's parameters reach the log through
// EventLog.WriteEvent(instance, parameters) alone.
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.Teams.Common.Logging.HealthLog
{
    public partial class EventLogWriter
    {
        static partial void AddMessageParameters(EventInstance eventInstance, List<string> parameters);
    }
}
