/*
 * Holds one object read from a snapshot: its identity fields, its place in a tree through Parent
 * and Children, its properties and its permissions. ParentId is worked out from the Id string
 * rather than from Parent, so the two can disagree if they are set inconsistently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Vma.SitProcessing.Snapshot;
using System.Linq;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    [Serializable]
    [DebuggerDisplay("{Type} : {Id} - {Path}")]
    public class SitObject
    {
        public SitObject()
        {
        }

        public string Id { get; set; }
        public int dbObjectId { get; set; }
        public string dbObjectGuid { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }

        public string Name { get; set; }

        public SitObject Parent
        {
            get;
            set;
        }

        /// <summary>
        /// SitObject does not override Equals or GetHashCode, so this set compares by reference:
        /// adding the same instance twice keeps one entry, but two distinct objects with the same
        /// Id both stay.
        /// </summary>
        private readonly HashSet<SitObject> children = new HashSet<SitObject>();
        public HashSet<SitObject> Children => children;

        /// <summary>
        /// Nullable set of children with propagated membership.
        /// </summary>
        public HashSet<SitObject> PropagatedChildren { get; set; }

        /// <summary>
        /// Level in the ADTree.
        /// </summary>
        public int Level { get; set; }
        public bool IsVMHierarchy { get; set; }

        public bool IsPrincipal()
        {
            return IsUser() || IsGroup();
        }

        /// <summary>
        /// The string comparison is ordinal and case-sensitive, so a Type of "user" does not count
        /// as a user.
        /// </summary>
        public bool IsUser()
        {
            return Type == @"User";
        }

        public bool IsGroup()
        {
            return Type == @"Group";
        }

        public bool IsDomain()
        {
            return Type == @"Domain";
        }

        public List<SitObjectProperty> Properties { get; } = new List<SitObjectProperty>();

        /// <summary>
        /// Duplicates are dropped by SitObjectPermission's key of principal, role and owner.
        /// </summary>
        public HashSet<SitObjectPermission> Permissions { get; } = new HashSet<SitObjectPermission>();

        public string ParentId
        {
            get
            {
                return GetParentId(Id);
            }
        }

        /// <summary>
        /// Cuts the id at its last backslash: "A\B\C" gives "A\B"; an id with no backslash gives an
        /// empty string, and a null id throws.
        /// </summary>
        public static string GetParentId(string id)
        {
            return id.Substring(0, Math.Max(id.LastIndexOf('\\'), 0));
        }

        public override string ToString()
        {
            return Type + @"_" + Id + @"_" + Path + @")";
        }
    }
}
