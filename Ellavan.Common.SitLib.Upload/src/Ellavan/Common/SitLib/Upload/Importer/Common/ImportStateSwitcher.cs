using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    /// <summary>
    /// Base for the strategies that decide when buffered import data is flushed while a monitored
    /// item's site collections are imported.
    /// </summary>
    public abstract class ImportStateSwitcher
    {
        protected ITraceLogger trace;

        /// <summary>
        /// Import Item Name e.g. SPFarm
        /// </summary>
        protected string mpItemName;

        public ImportStateSwitcher(string mpItemName, ITraceLogger trace)
        {
            this.mpItemName = mpItemName;
            this.trace = trace;
        }

        /// <summary>
        /// Prepares import state at the beginning of import
        /// </summary>
        public abstract void Init(BulkDataManager bdm);
        /// <summary>
        /// Is called after all shared scope objects has been imported
        /// </summary>
        public abstract void OnSharedScopeObjectsImport(BulkDataManager bdm);
        /// <summary>
        /// Checks whether switch is required or not
        /// </summary>
        public abstract bool IsScObjectsSwitchRequired(ICollection<string> objectGroupName, int fullScCount, int objectCount);
        /// <summary>
        /// Called each time when import state must be switched
        /// </summary>
        public abstract void OnScObjectSwitch(BulkDataManager bdm, ICollection<string> objectGroupName);
        /// <summary>
        /// Called between site collections import
        /// </summary>
        public virtual void OnScImport(int scOffset, int scFullCount)
        {
            // Logs roughly every tenth of the total; Math.Max keeps the divisor at least 1, so
            // with 7 site collections every offset is logged, and with 100 every offset divisible
            // by 10.
            if(scOffset % Math.Max(scFullCount / 10, 1) == 0)
            {
                trace.TraceInformation(@"{0} progress: {1}/{2}", mpItemName, scOffset, scFullCount);
            }
        }
        /// <summary>
        /// Check wheter error must be swallowed
        /// </summary>
        /// <returns>if import must be interrupted it returns false otherwise true</returns>
        public virtual bool OnScImportError(BulkDataManager bdm, string scPersistentId, Exception ex)
        {
            // Only SQL failures are swallowed so the next site collection can proceed; any other
            // exception interrupts the import.
            return ex is SqlException;
        }
        /// <summary>
        /// Is called after all job has been done
        /// </summary>
        public abstract void End(BulkDataManager bdm, ICollection<string> actualScList);
        /// <summary>
        /// Tells the caller whether ACL anchors are used during this import.
        /// </summary>
        public abstract bool UseAclAnchors { get; }
    }
}
