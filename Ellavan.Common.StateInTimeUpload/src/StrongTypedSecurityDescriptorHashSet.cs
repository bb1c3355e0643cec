/*
 * A set of StrongTypedSecurityDescriptor keys, stored as a case-insensitive map from Sddl digest
 * text to a case-insensitive set of the Type strings seen with it.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public class StrongTypedSecurityDescriptorHashSet
    {
        private Dictionary<string, HashSet<string>> _hashSet = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public bool Add(StrongTypedSecurityDescriptor item)
        {
            HashSet<string> content;
            if (!_hashSet.TryGetValue(item.Sddl, out content))
            {
                content = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                _hashSet.Add(item.Sddl, content);
            }

            // Returns false for a Type already present under this Sddl: adding (d, "User") and
            // then (d, "USER") returns true, then false.
            return content.Add(item.Type);
        }

        public bool Contains(StrongTypedSecurityDescriptor item)
        {
            HashSet<string> content;
            // A lookup never creates an inner set; an unknown Sddl returns false.
            if (_hashSet.TryGetValue(item.Sddl, out content))
            {
                return content.Contains(item.Type);
            }

            return false;
        }
    }
}
