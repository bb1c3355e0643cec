/*
 * Base workflow that sends session lookups and deletions to a DatabaseOperator supplied by a
 * subclass. Each call is scoped by the managed-object string and container id captured in the
 * constructor. The save methods are empty hooks that subclasses override. Most lookups catch
 * exceptions and return a marker value instead of throwing: -1, null, DateTime.MinValue or false.
 * Callers therefore cannot tell a failed query from an absent record.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    using Ellavan.Common.Services.Threading;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public abstract class ConfRepGeneralWorkflow : IConfRepGeneralWorkflow, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and passed to almost every DatabaseOperator call as the
        /// scope. GetZeroSessionId is the exception, since it takes its managed object as a
        /// parameter.
        /// </summary>
        protected string sManagedObject;
        protected Guid containerId;

        /// <summary>
        /// Read again on every call and never cached here, so a subclass must return a usable
        /// operator whenever any method runs.
        /// </summary>
        public abstract DatabaseOperator DatabaseOperator { get; }

        protected ConfRepGeneralWorkflow(string mo, Guid containerId)
        {
            this.sManagedObject = mo;
            this.containerId = containerId;
        }

        /// <summary>
        /// Does nothing in the base class; subclasses that persist changes override it. The
        /// cancellation token defaults to null.
        /// </summary>
        public virtual void SaveChangesToDatabase(List<IConfRepChange> ChangesList, ICancellationToken cancellationToken = null)
        {
        }

        public virtual void SaveSnapshotToDatabase(List<IConfRepObject> ObjectsList, ICancellationToken cancellationToken = null)
        {
        }

        public virtual void SaveSnapshotToDatabase(List<IConfRepSecurityObject> ObjectsList, ICancellationToken cancellationToken = null)
        {
        }

        /// <summary>
        /// Exceptions from the operator are not caught here and reach the caller.
        /// </summary>
        public virtual void DeleteZeroSession(int productCode)
        {
            this.DatabaseOperator.DeleteZeroSession(this.sManagedObject, productCode, this.containerId);
        }

        /// <summary>
        /// Always passes false as the second argument to the operator's DeleteSession.
        /// </summary>
        public virtual void DeleteSession(IConfRepSession Session, int productCode)
        {
            this.DatabaseOperator.DeleteSession(Session, false, this.sManagedObject, productCode, this.containerId);
        }

        public virtual List<DateTime> GetAvailableSessionsDateTime(int productCode)
        {
            // Keeps the order GetAvailableSessions returns. Any exception from that call
            // propagates.
            return (from session in this.GetAvailableSessions(productCode)
                    select session.SessionDate).ToList();
        }

        public virtual List<IConfRepSession> GetAvailableSessions(int productCode)
        {
            return this.DatabaseOperator.GetAvailableSessions(this.sManagedObject, productCode, this.containerId);
        }

        /// <summary>
        /// Returns false in three cases: no zero session exists (id -1), the item is not found in
        /// it, or any exception is thrown. The item's id from GetItem is discarded.
        /// </summary>
        public virtual bool IfItemZeroSessionExists(int productCode, string itemName)
        {
            bool itemExists = default;
            try
            {
                int zeroSessionId = this.DatabaseOperator.GetZeroSessionId(this.sManagedObject, productCode, this.containerId);
                if (zeroSessionId != -1)
                {
                    bool bFound = this.DatabaseOperator.GetItem(itemName, zeroSessionId, out _);
                    itemExists = bFound;
                }
            }
            catch
            {
                itemExists = false;
            }
            return itemExists;
        }

        public virtual bool IfZeroSessionExists(int productCode)
        {
            // Treats DateTime.MinValue as meaning no zero session. Unlike GetZeroSessionDateTime,
            // this method does not catch exceptions.
            return this.DatabaseOperator.GetZeroSessionDateTime(this.sManagedObject, productCode, this.containerId) != DateTime.MinValue;
        }

        /// <summary>
        /// Scopes the query by the managedObject argument rather than the stored field, but still
        /// uses the stored container id. A failure is logged and returns -1, the same value as no
        /// zero session.
        /// </summary>
        public virtual int GetZeroSessionId(string managedObject, int productCode)
        {
            var resultId = default(int);
            try
            {
                int zeroSessionId = this.DatabaseOperator.GetZeroSessionId(managedObject, productCode, this.containerId);
                resultId = zeroSessionId;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStringLoader.ResolveString(-1135067911), ex);
                resultId = -1;
            }
            return resultId;
        }

        /// <summary>
        /// Returns null on failure, so a caller must treat null differently from an empty list.
        /// </summary>
        public virtual List<string> GetSessionItems(int sessionId)
        {
            List<string> result = default;
            try
            {
                result = this.DatabaseOperator.GetSessionItems(sessionId);
            }
            catch (Exception ex)
            {
                var s = ResourceStringLoader.ResolveString(-1135067945) + ex.ToString();
                Trace.TraceInformation(s);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns -1 both when the item is missing and when the operator throws. The out value is
        /// overwritten when GetItem reports not found.
        /// </summary>
        public virtual int GetItemId(string item, int sessionId)
        {
            int result = default;
            try
            {
                bool bFound = this.DatabaseOperator.GetItem(item, sessionId, out int iItemId);
                if (!bFound)
                {
                    iItemId = -1;
                }
                result = iItemId;
            }
            catch (Exception ex)
            {
                var s = ResourceStringLoader.ResolveString(-1135067978) + ex.ToString();
                Trace.TraceInformation(s);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// A missing item is skipped silently. Because GetItemId already turns errors into -1, this
        /// catch only covers failures from DeleteSessionItem itself.
        /// </summary>
        public virtual void DeleteSessionItem(int sessionId, string itemName)
        {
            try
            {
                int itemId = this.GetItemId(itemName, sessionId);
                // Ids of 0 and above are treated as real items. For example, an id of 0 is
                // deleted, while -1 skips the deletion.
                if (itemId >= 0)
                {
                    this.DatabaseOperator.DeleteSessionItem(sessionId, itemId);
                }
            }
            catch (Exception ex)
            {
                var s = ResourceStringLoader.ResolveString(-1135068005) + ex.ToString();
                Trace.TraceInformation(s);
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue on any exception, the same value IfZeroSessionExists reads as
        /// no zero session.
        /// </summary>
        public virtual DateTime GetZeroSessionDateTime(int productCode)
        {
            var result = default(DateTime);
            try
            {
                DateTime zeroSessionDateTime = this.DatabaseOperator.GetZeroSessionDateTime(this.sManagedObject, productCode, this.containerId);
                result = zeroSessionDateTime;
            }
            catch
            {
                DateTime minValue = DateTime.MinValue;
                result = minValue;
            }
            return result;
        }

        /// <summary>
        /// Uses the same pattern as GetZeroSessionDateTime, returning DateTime.MinValue on any
        /// exception.
        /// </summary>
        public virtual DateTime GetZeroSessionFullDateTime(int productCode)
        {
            var result = default(DateTime);
            try
            {
                DateTime zeroSessionFullDateTime = this.DatabaseOperator.GetZeroSessionFullDateTime(this.sManagedObject, productCode, this.containerId);
                result = zeroSessionFullDateTime;
            }
            catch
            {
                DateTime minValue = DateTime.MinValue;
                result = minValue;
            }
            return result;
        }

        /// <summary>
        /// Holds nothing to release; subclasses that own resources override this.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
