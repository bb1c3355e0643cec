using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Class represents the number of unique paths in individual classes. Needed for counting in the way that the object path was counted once for each class
    /// </summary>
    public abstract class ObjectsCountByClasses : IObjectsCountByClasses, IDisposable
    {
        /// <summary>
        /// Collected groups of data classification
        /// </summary>
        public Dictionary<int, GroupObjectsCountByClasses> DataClassificationGroups { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected ObjectsCountByClasses()
        {
            this.DataClassificationGroups = new Dictionary<int, GroupObjectsCountByClasses>();
        }

        /// <summary>
        /// Updating counters of unique paths in data classification groups
        /// </summary>
        /// <param name="dcObject">Object DataClasssification</param>
        public abstract void Update(DataClassificationObject dcObject);

        /// <summary>
        /// Tracing objects count by data classification
        /// </summary>
        /// <param name="objectsCountByClasses">Objects count by data classification</param>
        /// <param name="logWriter">Log writer</param>
        public static void TraceObjectsCountByClasses(IObjectsCountByClasses objectsCountByClasses, ILogWriter logWriter)
        {
            // Each total adds the entry counts of every classification group, so a server present
            // in three groups adds 3 to the total rather than 1.
            var totalServers = Sum(objectsCountByClasses.DataClassificationGroups, x => x.Servers.Values.Count);
            var totalShares = Sum(objectsCountByClasses.DataClassificationGroups, x => x.Shares.Count);
            var totalFolders = Sum(objectsCountByClasses.DataClassificationGroups, x => x.TopFolders.Values.Count);
            logWriter.TraceInformation($"Servers per classes - {totalServers}; Shares per classes - {totalShares}; Folders per classes - {totalFolders}");
        }

        /// <summary>
        /// Getting the sum for array from a Dictionary.
        /// </summary>
        /// <param name="dataClassificationGroups">Collected groups of data classification</param>
        /// <param name="getter">Function for receiving value from a Dictionary item</param>
        /// <returns>Sum</returns>
        private static int Sum(Dictionary<int, GroupObjectsCountByClasses> dataClassificationGroups, Func<GroupObjectsCountByClasses, int> getter)
        {
            return dataClassificationGroups.Values.Select(getter).Sum();
        }

        /// <summary>
        /// Updating the collected group of objects
        /// </summary>
        /// <param name="dcObject">Data classification object</param>
        /// <param name="key">Update key</param>
        /// <param name="objectsCountLevel">Level of data uniqueness</param>
        /// <param name="topObjects">Top objects received</param>
        protected static void Update(DataClassificationObject dcObject, string key, int objectsCountLevel, IDictionary<string, ObjectsByClassesCacheData> topObjects)
        {
            Update(key, objectsCountLevel, topObjects, dcObject.Classifications);
        }

        /// <summary>
        /// Updating the collected group of objects
        /// </summary>
        /// <param name="key">Update key</param>
        /// <param name="objectsCountLevel">Level of data uniqueness</param>
        /// <param name="topObjects">Top objects received</param>
        /// <param name="classes">Object classifications</param>
        public static void Update(string key, int objectsCountLevel, IDictionary<string, ObjectsByClassesCacheData> topObjects, IList<int> classes)
        {
            // Null or empty keys are ignored, so objects without a server, share or folder name
            // are not counted at that level.
            if (string.IsNullOrEmpty(key)) return;
            // The level is fixed by whichever call first creates the entry; later calls with a
            // different level for the same key do not change it.
            if (!topObjects.ContainsKey(key))
                topObjects.Add(key, new ObjectsByClassesCacheData(objectsCountLevel));
            topObjects[key].Update(classes);
        }

        /// <summary>
        /// Clearing <see cref="DataClassificationGroups"/>
        /// </summary>
        public virtual void Dispose()
        {
            // Only the groups are emptied; the instance stays usable and later updates start again
            // from empty counters.
            this.DataClassificationGroups.Clear();
        }
    }
}
