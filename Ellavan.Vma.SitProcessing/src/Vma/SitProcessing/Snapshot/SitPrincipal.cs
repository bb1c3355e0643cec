using System.Diagnostics;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    /// <summary>
    /// Represents a Sit user or group
    /// </summary>
    [DebuggerDisplay(@"{Id}-{Name}: {IsGroup}")]
    public class SitPrincipal
    {
        /// <summary>
        /// Sid string
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// A unique Name (MachineName\UserName)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Is this principal a group
        /// </summary>
        public bool IsGroup { get; set; }
    }
}
