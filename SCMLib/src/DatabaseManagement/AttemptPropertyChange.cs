using System;

namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Attempt to modify a property
    /// </summary>
    [Serializable()]
    public class AttemptPropertyChange : PropertyChange
    {
        /// <summary>
        /// Type of this detail, <see cref="ScDetailsTypes"/>
        /// </summary>
        public override ScDetailsTypes DetailType
        {
            // Each subclass returns its own tag so consumers can tell apart details that have the
            // same fields.
            get { return ScDetailsTypes.AttemptPropertyChange; }
        }

        /// <summary>
        /// Gets alert info as a user friendly text
        /// </summary>
        /// <returns>user friendly alert info</returns>
        public override string ToString()
        {
            // Null and empty values both print as NULL, so the text cannot tell them apart.
            return "Name: " + Name + Environment.NewLine +
                    "Old value: " + (string.IsNullOrEmpty(OldValue) ? "NULL" : OldValue) + Environment.NewLine +
                    "New value: " + (string.IsNullOrEmpty(NewValue) ? "NULL" : NewValue);
        }
    }

    /// <summary>
    /// Modification of a dynamic properties
    /// </summary>
    [Serializable()]
    public class DynamicPropertyChange : PropertyChange
    {
        /// <summary>
        /// Type of this detail, <see cref="ScDetailsTypes"/>
        /// </summary>
        public override ScDetailsTypes DetailType
        {
            // Same fields and text as PropertyChange; only the type tag differs.
            get { return ScDetailsTypes.DynamicPropertyChange; }
        }


        /// <summary>
        /// Gets alert info as a user friendly text
        /// </summary>
        /// <returns>user friendly alert info</returns>
        public override string ToString()
        {
            // The layout must match the other change types, since only DetailType distinguishes
            // them.
            return "Name: " + Name + Environment.NewLine +
                    "Old value: " + (string.IsNullOrEmpty(OldValue) ? "NULL" : OldValue) + Environment.NewLine +
                    "New value: " + (string.IsNullOrEmpty(NewValue) ? "NULL" : NewValue);
        }
    }

    /// <summary>
    /// This detail is a change done on a property (change old value to a new value, change the name from one to another, etc).
    /// It has current name, old value and, possibly, new value.
    /// </summary>
    [Serializable()]
    public class PropertyChange : PropertyNameChange
    {
        /// <summary>
        /// Values are stored as text; the originals' types are not kept.
        /// </summary>
        private string oldValue;

        private string newValue;

        /// <summary>
        /// Old value of this property
        /// </summary>
        public virtual string OldValue
        {
            get { return oldValue; }
            set { oldValue = value; }
        }

        /// <summary>
        /// New value of this property
        /// </summary>
        public virtual string NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }

        /// <summary>
        /// Type of this detail, <see cref="ScDetailsTypes"/>
        /// </summary>
        public override ScDetailsTypes DetailType
        {
            // Subclasses override this again, so test DetailType rather than the CLR type when a
            // type tag is needed.
            get { return ScDetailsTypes.PropertyChange; }
        }

        /// <summary>
        /// Gets alert info as a user friendly text
        /// </summary>
        /// <returns>user friendly alert info</returns>
        public override string ToString()
        {
            // Name is printed as is, so a null name shows as blank, while values print NULL.
            return "Name: " + Name + Environment.NewLine +
                    "Old value: " + (string.IsNullOrEmpty(OldValue) ? "NULL" : OldValue) + Environment.NewLine +
                    "New value: " + (string.IsNullOrEmpty(NewValue) ? "NULL" : NewValue);
        }
    }
    /// <summary>
    /// Multiple modification of a properties (e.g changing value of a property for several objects).
    /// It has current name, old value and, possibly, new value.
    /// </summary>
    [Serializable()]
    public class PropertyMultipleChange : PropertyChange
    {
        /// <summary>
        /// Type of this detail, <see cref="ScDetailsTypes"/>
        /// </summary>
        public override ScDetailsTypes DetailType
        {
            // Holds one old/new pair for the whole batch; the affected objects are not listed
            // here.
            get { return ScDetailsTypes.PropertyMultipleChange; }
        }

        /// <summary>
        /// Gets alert info as a user friendly text
        /// </summary>
        /// <returns>user friendly alert info</returns>
        public override string ToString()
        {
            return "Name: " + Name + Environment.NewLine +
                    "Old value: " + (string.IsNullOrEmpty(OldValue) ? "NULL" : OldValue) + Environment.NewLine +
                    "New value: " + (string.IsNullOrEmpty(NewValue) ? "NULL" : NewValue);
        }
    }

    /// <summary>
    /// This detail is a change done on a property (change old value to a new value, change the name from one to another, etc).
    /// It has current name, old value and, possibly, new value.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class PropertyNameChange : IScDetail, ICloneable
    {
        /// <summary>
        /// Name reads and writes this field; only the current name is kept, not the previous one.
        /// </summary>
        private string newName;

        /// <summary>
        /// Name of a property modified
        /// </summary>
        public virtual string Name
        {
            get { return newName; }
            set { newName = value; }
        }

        /// <summary>
        /// Type of this detail, always returns ScDetailsTypes.PropertyNameChange
        /// </summary>
        public virtual ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyNameChange; }
        }

        /// <summary>
        /// Clone this detail
        /// </summary>
        /// <returns>cloned copy of detail</returns>
        public object Clone()
        {
            // This is a shallow copy; because all fields are strings, the copy and the original do
            // not share mutable state.
            return MemberwiseClone();
        }


        /// <summary>
        /// Gets alert info as a user friendly text
        /// </summary>
        /// <returns>user friendly alert info</returns>
        public override string ToString()
        {
            // Only the name is shown here; subclasses add the values. DebuggerDisplay uses the
            // override of the runtime type.
            return "Name: " + Name;
        }
    }
}
