/*
 * Bit flags grouping conflicts into auditing and event log kinds.
 */
using System;

namespace Ellavan.ADA.Common.Audit
{
    [Flags]
    public enum ConflictGroups
    {
        None = 0,
        Auditing = 2,
        EventLog = 4
    }
}
