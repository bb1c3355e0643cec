/*
 * Holds one audit setting: a name fixed at construction and a collection of string values that
 * callers fill.
 */
using System.Collections.ObjectModel;


namespace Ellavan.ADA.PreflightAudit
{
    internal class AuditSetting
    {
        private readonly string name;
        private readonly Collection<string> values = new Collection<string>();

        public AuditSetting(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }

        public Collection<string> Values { get { return values; } }
    }
}
