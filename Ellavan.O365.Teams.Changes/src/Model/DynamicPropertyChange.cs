using System.Diagnostics;

namespace Ellavan.O365.Teams.Changes.Model
{
    /// <summary>
    /// Change of a dynamic parameter, showing old and new value; written to the activity record as
    /// a DynamicParameter node (ActivityRecordNodeHelper.AddDetail).
    /// </summary>
    [DebuggerDisplay("DynamicPropertyChange: {Name} = {OldValue} --> {NewValue}")]
    public class DynamicPropertyChange : PropertyChange
    {
        public DynamicPropertyChange(string internalName, string oldValue, string newValue, string name = null) : base(internalName, oldValue, newValue, name)
        {
        }
    }
}
