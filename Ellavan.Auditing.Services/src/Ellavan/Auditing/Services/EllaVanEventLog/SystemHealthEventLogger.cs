using System.Diagnostics;

namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    /// <summary>
    /// Missing from the tree; written from its callers. Writes a health event with its insertion
    /// strings to the event log under the given source; the entry type follows the event.
    /// </summary>
    public static class SystemHealthEventLogger
    {
        public static void WriteEvent(string logSource, SystemHealthLogEvents ev, params string[] arParameters)
        {
            var instance = new EventInstance((long)ev, 0, GetEntryType(ev));
            EventLog.WriteEvent(logSource, instance, arParameters);
        }

        private static EventLogEntryType GetEntryType(SystemHealthLogEvents ev)
        {
            switch (ev)
            {
                case SystemHealthLogEvents.evCompleteMOError:
                case SystemHealthLogEvents.evGeneralError:
                case SystemHealthLogEvents.evLocationError:
                case SystemHealthLogEvents.ThrottlingError:
                case SystemHealthLogEvents.ErrorMultitenant_CannotLogOn:
                    return EventLogEntryType.Error;
                case SystemHealthLogEvents.evCompleteMOWarning:
                case SystemHealthLogEvents.ThrottlingWarning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
