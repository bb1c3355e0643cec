using System;
using System.Collections.Generic;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Represents a control access right (extended right) defined in the directory configuration.
    /// </summary>
    public class ControlAccessRight : IComparable<ControlAccessRight>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlAccessRight"/> class.
        /// </summary>
        public ControlAccessRight()
        {
        }

        /// <summary>
        /// Get or set the object GUID.
        /// </summary>
        public Guid ObjectGuid { get; set; }

        /// <summary>
        /// Get or set the rights GUID.
        /// </summary>
        public Guid RightsGuid { get; set; }

        /// <summary>
        /// Get or set the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or set the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Get the GUIDs of the classes the right applies to.
        /// </summary>
        public List<Guid> AppliesTo { get; } = new List<Guid>();

        /// <summary>
        /// Get or set the type of the right.
        /// </summary>
        public ControlAccessRightType Type { get; set; }

        /// <summary>
        /// Orders by ObjectGuid alone, matching Equals and GetHashCode. A null argument throws
        /// ArgumentException instead of sorting first.
        /// </summary>
        public int CompareTo(ControlAccessRight other)
        {
            if (other != null)
            {
                return ObjectGuid.CompareTo(other.ObjectGuid);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Any object that is not a ControlAccessRight, and null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ControlAccessRight;
            if (other == null)
            {
                return false;
            }
            return Equals(other);
        }

        /// <summary>
        /// Identity is ObjectGuid alone. Two rights with the same ObjectGuid but different names or
        /// RightsGuid are equal.
        /// </summary>
        public bool Equals(ControlAccessRight obj)
        {
            if (obj != null)
            {
                return ObjectGuid.Equals(obj.ObjectGuid);
            }
            return false;
        }

        /// <summary>
        /// Must stay based on ObjectGuid only, to agree with Equals for hash-based collections.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectGuid.GetHashCode();
        }
    }
}
