/*
 * Groups the settings of one audit entry in a collection that is created once and filled by
 * callers.
 */
using System.Collections.ObjectModel;


namespace Ellavan.ADA.PreflightAudit
{
    internal class AuditEntry
    {
        #region interface

        private readonly Collection<AuditSetting> settings = new Collection<AuditSetting>();

        public Collection<AuditSetting> Settings { get { return settings; } }

        #endregion
    }
}
