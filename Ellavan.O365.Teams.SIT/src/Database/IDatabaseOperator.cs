using System;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.SIT.Database
{
    public interface IDatabaseOperator : IDisposable
    {
        /// <summary>
        /// Update string with session.
        /// </summary>
        /// <param name="sessionTime">Session time.</param>
        /// <returns>Id of new session.</returns>
        int AddOrUpdateSession(DateTime sessionTime, string monitoringPlanName, Guid monitoringPlanId);

        /// <summary>
        /// Add item to database.
        /// Originaly it is LOSnodes.
        /// </summary>
        /// <param name="name">Item name.</param>
        /// <param name="session">Session.</param>
        /// <returns>Id of new item.</returns>
        int AddItem(string name, int session);

        /// <summary>
        /// Add origianl property to database, for future unification.
        /// </summary>
        /// <param name="original">Original property name.</param>
        /// <param name="friendly">Human friendly property name.</param>
        /// <returns>Id of new property.</returns>
        int AddObjectProperty(string original, string friendly);

        /// <summary>
        /// Returns the new type id.
        /// </summary>
        int AddObjectType(string type);

        /// <summary>
        /// Add object segment to database.
        /// </summary>
        /// <param name="name">Segment name/</param>
        /// <param name="sessionId">Session id.</param>
        /// <returns>Id of new segment.</returns>
        int AddObjectSegment(string name, int sessionId);

        /// <summary>
        /// Null when the plan has no zero session.
        /// </summary>
        DateTime? GetZeroSessionDateTime(string monitoringPlanName, Guid monitoringPlanId);

        /// <summary>
        /// Used to seed client-side id generation, so new rows continue above the highest existing
        /// id.
        /// </summary>
        int GetObjectsHighestId(int sessionId);

        /// <summary>
        /// Seeds property value ids in the same way as GetObjectsHighestId.
        /// </summary>
        int GetObjectPropertyValuesHighestId(int sessionId);

        /// <summary>
        /// Get session datetime and id
        /// </summary>
        IDictionary<int, string> GetSessionItems(Guid monitoringPlanId);

        /// <summary>
        /// Works only for zero session.
        /// </summary>
        void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime);

        /// <summary>
        /// Called once a segment's rows have been uploaded.
        /// </summary>
        void SwitchHiddenObjects(int sessionId, int itemId, string segmentName);
        /// <summary>
        /// SessionUploader calls this after every segment, whether or not the upload succeeded.
        /// </summary>
        void DeleteHiddenObjects(int sessionId);
        void DeleteZeroSession(string monitoringPlanName, Guid monitoringPlanId);
        void DeleteItem(int itemId);
    }
}
