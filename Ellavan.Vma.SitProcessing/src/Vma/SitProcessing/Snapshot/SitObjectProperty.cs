/*
 * Holds one object property: its mapped and original names, its text value, its type, and whether
 * it has several values.
 */
using System.Diagnostics;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    [DebuggerDisplay(@"{Name}({OriginalName}): {Value}")]
    public class SitObjectProperty
    {
        public string Name { get; set; }

        public string OriginalName { get; set; }

        public bool IsMultiValued { get; set; }
        
        public string Value { get; set; }

        public string Type { get; set; }
    }
}
