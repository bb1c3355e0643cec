/*
 * Keeps a thread-safe map from computer id to the archive item info used for that computer,
 * logging each change. Each method takes the same lock. A null or empty id is ignored by writes
 * and yields null on read.
 */
using Ellavan.UAVR.AuditArchive;
using System.Collections.Generic;
using UAVR.Common;

namespace UAVRServer
{
    public class ComputerItemMap
    {
        #region Fields

        private readonly ILogger m_Logger;
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so ids that differ only
        /// in case are separate entries.
        /// </summary>
        private readonly Dictionary<string, ItemInfo> m_Map = new Dictionary<string, ItemInfo>();
        private readonly object m_SyncRoot = new object();

        #endregion Fields

        #region Constructors

        public ComputerItemMap(ILogger logger)
        {
            m_Logger = logger;
        }
        #endregion Constructors
        #region Methods
        /// <summary>
        /// A later call for the same id replaces the stored info. A null itemInfo is stored as is
        /// and later comes back as null from Get.
        /// </summary>
        public void AddOrUpdate(string computerId, ItemInfo itemInfo)
        {
            lock (m_SyncRoot)
            {
                if (string.IsNullOrEmpty(computerId))
                    return;

                if (m_Map.ContainsKey(computerId))
                {
                    m_Map[computerId] = itemInfo;
                    m_Logger.Info($"Updated item map computerName = {computerId} itemInfo={itemInfo}");
                }
                else
                {
                    m_Map.Add(computerId, itemInfo);
                    m_Logger.Info($"Adding item map computerName = {computerId} itemInfo={itemInfo}");
                }
            }
        }

        public void Remove(string computerId)
        {
            lock (m_SyncRoot)
            {
                if (string.IsNullOrEmpty(computerId))
                    return;

                if (m_Map.ContainsKey(computerId))
                {
                    m_Map.Remove(computerId);
                    m_Logger.Info("Removed item map ID = " + computerId);
                }
            }
        }

        /// <summary>
        /// Null means no id, an unknown id (logged as a warning) or a stored null value; callers
        /// cannot tell these apart.
        /// </summary>
        public ItemInfo Get(string computerId)
        {
            lock (m_SyncRoot)
            {
                if (string.IsNullOrEmpty(computerId))
                    return null;

                if (m_Map.ContainsKey(computerId))
                {
                    return m_Map[computerId];
                }
                m_Logger.Warning("Attempt to get nonexistent agent item local= " + computerId);
                return null;
            }
        }
        #endregion Methods
    }
}
