/*
 * Holds the state shared by collectors of one scope item: the context and its health log, a
 * working folder, a date-time converter and whether the run is state-in-time. Derived classes may
 * reassign the session and the forced-run flag.
 */
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using static Ellavan.O365.Teams.Common.Utils.DateTimeUtil;

namespace Ellavan.O365.Teams.Collector
{
    public class CollectorBase
    {
        protected readonly SingleItemCollectorContext context;
        protected readonly IHealthLog healthLog;
        protected readonly string workingFolder;
        protected readonly DateTimeConverter dateTimeConverter;
        protected readonly bool isSit;

        /// <summary>
        /// Not set here, so it stays null until a derived class assigns it.
        /// </summary>
        protected Session session;
        protected bool isForcedRun;

        /// <summary>
        /// Protected, so only derived collectors can be built; isForcedRun starts as the context's
        /// value.
        /// </summary>
        protected CollectorBase(SingleItemCollectorContext context, string workingFolder, bool isSit)
        {
            this.context = context;
            healthLog = context.HealthLog;
            this.workingFolder = workingFolder;
            isForcedRun = context.IsForcedRun;
            this.isSit = isSit;

            dateTimeConverter = isSit ? new DateTimeConverter(SettingsKeys.SnapshotStateInTimeDataFormat) :
                                                new DateTimeConverter(SettingsKeys.SnapshotStateInTimeDataFormat);
        }
    }
}
