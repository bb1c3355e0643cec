using System;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// Common logic shared by every instance of <see cref="ICommonChangesProcessor"/>.
    /// <para>The functional is needed to be extracted from changes processors to hide some internal functions for this</para>
    /// </summary>
    public class CommonChangesSnapshotProcessor
    {
        private readonly RealTimeStorage realTimeStorage;

        public CommonChangesSnapshotProcessor(RealTimeStorage realTimeStorage)
        {
            this.realTimeStorage = realTimeStorage;
        }

        /// <summary>
        /// Check if the object is present in <see cref="RealTimeStorage"/>.
        /// <para>To check if the object is new it is better to use cache, because for database based snapshots it could increase the speed.</para>
        /// </summary>
        /// <param name="objectId"><see cref="Guid"/> specifies an object identifier.</param>
        /// <returns><value>true</value> if the object is present in the snapshot.</returns>
        internal bool IsInSnapshot(Guid objectId)
        {
            return this.realTimeStorage.Contains(objectId);
        }

        /// <summary>
        /// Reads the snapshot first and queries the API only when the object or property is missing
        /// there.
        /// </summary>
        internal bool TryGetValue(Guid changeAffectedObjectId, string originalPropName, Func<AzureAdQueryResult> queryApi, out string originalValue)
        {
            bool ret = false;
            // Null when the object is absent and no query is given; an empty string when the query
            // path ran and found nothing.
            originalValue = null;

            if (this.realTimeStorage.Contains(changeAffectedObjectId))
            {
                ret = this.realTimeStorage.GetObjectProperties(changeAffectedObjectId).TryGetPropertyValue(originalPropName, out originalValue);
                if (!ret)
                {
                    ret = InternalTryGetValue(queryApi, originalPropName, out originalValue);
                }
            }
            else
            {
                ret = InternalTryGetValue(queryApi, originalPropName, out originalValue);
            }

            return ret;
        }

        /// <summary>
        /// Use diff query api to extract the object property (attribute) value.
        /// <para>This kind of query must be used because snapshot for the object could be broken (deleted).</para>
        /// </summary>
        /// <param name="queryApi">The query which returns the object data.</param>
        /// <param name="originalPropName">The name of the object property (attribute).</param>
        /// <param name="originalValue">The original value of the object property.</param>
        /// <returns><value>true</value> if the query is performed and the property value is found.</returns>
        private bool InternalTryGetValue(Func<AzureAdQueryResult> queryApi, string originalPropName, out string originalValue)
        {
            bool ret = false;
            originalValue = String.Empty;

            // Without a query the result is false with an empty string.
            if(queryApi != null)
            {
                AzureAdQueryResult original = queryApi();
                ret = original != null && original.TryGetValue(originalPropName, out originalValue);
            }

            return ret;
        }
    }
}
