/*
 * Holds two lists of container state entries, one for long-term storage and one for the database.
 * The properties return the lists themselves, so callers add and remove entries in place and can
 * never swap in a new list.
 */
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class StateInTimeConfiguration
    {
        #region Private fields

        private readonly List<StateInTimeContainerInfo> m_longTermContainers =
            new List<StateInTimeContainerInfo>();

        private readonly List<StateInTimeContainerInfo> m_databaseContainers =
            new List<StateInTimeContainerInfo>();

        #endregion

        #region Public properties

        public List<StateInTimeContainerInfo> LongTermContainers
        {
            get { return m_longTermContainers; }
        }

        public List<StateInTimeContainerInfo> DatabaseContainers
        {
            get { return m_databaseContainers; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes a "LongTermStorage{" header, each long-term container on its own line, then "};
        /// Database{" and each database container on its own line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("LongTermStorage{");
            LongTermContainers.ForEach(container => result.AppendLine(container.ToString()));
            result.AppendLine("}; Database{");
            DatabaseContainers.ForEach(container => result.AppendLine(container.ToString()));
            return result.ToString();
        }

        #endregion
    }
}
