using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    /// <summary>
    /// Represents a Sit role
    /// </summary>
    [DebuggerDisplay(@"{Id}-{Name}: {Privileges.Count}")]
    public class SitRole
    {
        public SitRole()
        {
        }

        /// <summary>
        /// AuditArchive DB Id
        /// </summary>
        public int dbId
        {
            get; set;
        }

        /// <summary>
        /// Guid of the role
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Friendly name of the role
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The list of role privileges mapped to an id for compression
        /// </summary>
        public BitArray MappedPrivileges { get; set; }


        /// <summary>
        /// The list of role privileges
        /// </summary>
        public List<string> Privileges { get; set; } = new List<string>();
    }
}
