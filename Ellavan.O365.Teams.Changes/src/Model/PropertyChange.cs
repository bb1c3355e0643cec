/*
 * Property-level change details, all built on PropertyNameChange, which keeps an internal name and
 * a display name that falls back to it. The subclasses add either an old and new value pair, added
 * and removed values held as single strings, or one plain value. DebuggerDisplay attributes set
 * how each one appears in the debugger.
 */
using System.Diagnostics;

namespace Ellavan.O365.Teams.Changes.Model
{
    [DebuggerDisplay("PropertyChange: {Name} = {OldValue} --> {NewValue}")]
    public class PropertyChange : PropertyNameChange
    {
        public PropertyChange(string internalName, string oldValue, string newValue, string name = null) : base(internalName, name)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    [DebuggerDisplay("PropertyMultipleChange: {Name} = Added: {AddedValues}, Removed: {RemovedValues}")]
    public class PropertyMultipleChange : PropertyNameChange
    {
        /// <summary>
        /// Removed values come before added values here, the reverse of the property order below,
        /// so swapped arguments would put each list in the wrong property.
        /// </summary>
        public PropertyMultipleChange(string internalName, string removedValues, string addedValues, string name = null) : base(internalName, name)
        {
            RemovedValues = removedValues;
            AddedValues = addedValues;
        }

        public string AddedValues { get; set; }
        public string RemovedValues { get; set; }
    }

    [DebuggerDisplay("PropertyNameChange: {Name}")]
    public class PropertyNameChange : IDetail
    {
        public PropertyNameChange(string internalName, string name = null)
        {
            InternalName = internalName;
            // Only null falls back: ("Title", null) gives the Name "Title", while an empty string
            // stays empty.
            Name = name ?? internalName;
        }

        public string Name { get; set; }

        public string InternalName { get; set; }
    }

    [DebuggerDisplay("PropertyNameValue: {Name} = {Value}")]
    public class PropertyNameValue : PropertyNameChange
    {
        public PropertyNameValue(string internalName, string value, string name = null) : base(internalName, name)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
