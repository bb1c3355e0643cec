using System;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer.Statuses
{
    public class DataCollectionStatusDto
    {
        public string Description;
        public string State;
        public DateTime StatusDateTime;

        /// <summary>
        /// Running is reported as the OK state, stamped with the current UTC time.
        /// </summary>
        public static DataCollectionStatusDto GetRunningStatus()
        {
            return new DataCollectionStatusDto
                       {Description = String.Empty, State = ConnectionResult.Status.OK, StatusDateTime = DateTime.UtcNow};
        }

        /// <summary>
        /// Stopped is reported as the Unknown state, not a distinct stopped value.
        /// </summary>
        public static DataCollectionStatusDto GetStoppedStatus()
        {
            return new DataCollectionStatusDto
                       {
                           Description = String.Empty, State = ConnectionResult.Status.Unknown,
                           StatusDateTime = DateTime.UtcNow
                       };
        }
    }
}
