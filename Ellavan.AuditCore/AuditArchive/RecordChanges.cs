// Part of Ellavan.AuditCore, missing from the tree and written from its callers (120's
// SharePointActivityRecordVisitor and AuditChangeCreationPolicy): the changes an activity record's
// details carry. Only the members the callers set or read are here.
namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    /// <summary>A property changed from one value to another.</summary>
    public class PropertyChange
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    /// <summary>A multi-valued property: the values added and removed.</summary>
    public class PropertyMultipleChange
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string AddedValues { get; set; }
        public string RemovedValues { get; set; }
    }

    /// <summary>A renamed property (no caller sets its members).</summary>
    public class PropertyNameChange
    {
    }

    /// <summary>An attempted change (no caller sets its members).</summary>
    public class AttemptPropertyChange
    {
    }

    /// <summary>A change of a dynamic property (no caller sets its members).</summary>
    public class DynamicPropertyChange
    {
    }

    /// <summary>Why a change failed.</summary>
    public class PropertyErrorCauseMessage
    {
        /// <summary>The error's code text (152's failed-logon records: the SQL error and state).</summary>
        public string ErrorId { get; set; }
    }
}
