/*
 * Holds the long-term storage and database container lists of a State-in-Time configuration and
 * renders them as text.
 */
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Common.SitLib.Management.Configuration
{
    public class StateInTimeConfiguration
    {
        /// <summary>
        /// Both lists are created with the object and have no setter, so they are never null and
        /// callers fill them in place through the properties.
        /// </summary>
        private readonly List<StateInTimeContainerInfo> _longTermContainers = new List<StateInTimeContainerInfo>();
        private readonly List<StateInTimeContainerInfo> _databaseContainers = new List<StateInTimeContainerInfo>();
        

        public StateInTimeConfiguration()
        {
        }

        public List<StateInTimeContainerInfo> LongTermContainers
        {
            get
            {
                return _longTermContainers;
            }
        }

        public List<StateInTimeContainerInfo> DatabaseContainers
        {
            get
            {
                return _databaseContainers;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // For example, one long-term container and no database containers give three lines:
            // this header, that container's text, then the database header.
            builder.AppendLine("LongTermStorageSnapshotConfiguration");
            this.LongTermContainers.ForEach(x => builder.AppendLine(x.ToString()));
            builder.AppendLine("DatabaseSnapshotConfiguration");
            this.DatabaseContainers.ForEach(x => builder.AppendLine(x.ToString()));
            return builder.ToString();
        }
    }
}
