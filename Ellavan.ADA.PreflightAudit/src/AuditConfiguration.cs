/*
 * Pairs a naming-context type string, fixed at construction, with a list of audit entries; only
 * the list's contents can change, not the list itself.
 */
using System.Collections.ObjectModel;

namespace Ellavan.ADA.PreflightAudit
{
    internal class AuditConfiguration
    {
        private readonly string _type;
        private readonly Collection<AuditEntry> _entries = new Collection<AuditEntry>();
        public AuditConfiguration(string type)
        {
            _type = type;
        }

        public string Type
        {
            get { return _type; }
        }

        public Collection<AuditEntry> Entries
        {
            get { return _entries; }
        }
    }

}
