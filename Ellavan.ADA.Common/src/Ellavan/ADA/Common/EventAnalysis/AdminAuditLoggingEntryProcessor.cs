/*
 * Feeds every audit log entry returned by the manager to each handler in turn, keeping handler
 * order for each entry. All handlers see an entry before the next entry is taken.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class AdminAuditLoggingEntryProcessor : IAuditLoggingEntryProcessor
    {
        #region Fields

        readonly IAdminAuditLoggingManager _manager; 
        
        #endregion
        
        #region Constructor

        public AdminAuditLoggingEntryProcessor(IAdminAuditLoggingManager manager)
        {
            _manager = manager;
        }
        #endregion
        
        #region Implementation of IAuditLoggingEntryProcessor

        /// <summary>
        /// The handlers sequence is enumerated again for every entry, and with no handlers the
        /// entries are still read.
        /// </summary>
        public void ProcessAuditLoggingEntries(IEnumerable<IAuditLoggingEntryHandler> handlers)
        {
            foreach (AALResult._Event aalResultEvent in _manager.GetEntries ())
            {
                AALResult._Event localAalResultEvent = aalResultEvent;

                foreach (IAuditLoggingEntryHandler processor in handlers)
                {
                    processor.ProcessEvent (localAalResultEvent);
                }
            }
        }

        #endregion        
    }
}
