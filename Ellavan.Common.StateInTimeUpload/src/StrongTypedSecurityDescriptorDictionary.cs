/*
 * Maps StrongTypedSecurityDescriptor keys to values in two levels: an outer dictionary keyed by
 * the Sddl digest text, then an inner one keyed by Type. Both levels compare ordinally and ignore
 * case, so a lookup hits only when both parts match in that sense.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public class StrongTypedSecurityDescriptorDictionary<T>
    {
        private Dictionary<string, Dictionary<string, T>> _dictionary = new Dictionary<string, Dictionary<string, T>>(StringComparer.OrdinalIgnoreCase);

        public void Add(StrongTypedSecurityDescriptor key, T value)
        {
            Dictionary<string, T> content;
            if (!_dictionary.TryGetValue(key.Sddl, out content))
            {
                content = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
                _dictionary.Add(key.Sddl, content);
            }

            // A second value for the same Sddl and Type, even one differing only in case such as
            // "User" and "USER", throws as Dictionary.Add does; a null Type throws too. If the
            // inner dictionary was created just above, it stays in place when this throws.
            content.Add(key.Type, value);
        }

        public bool ContainsKey(StrongTypedSecurityDescriptor key)
        {
            Dictionary<string, T> content;
            // An unknown Sddl is a miss, and the lookup creates no inner dictionary.
            if (_dictionary.TryGetValue(key.Sddl, out content))
            {
                return content.ContainsKey(key.Type);
            }

            return false;
        }

        public bool TryGetValue(StrongTypedSecurityDescriptor key, out T value)
        {
            // Reset first so value is default(T) whenever false is returned, including when the
            // Sddl is absent.
            value = default(T);

            Dictionary<string, T> content;
            if (_dictionary.TryGetValue(key.Sddl, out content))
            {
                return content.TryGetValue(key.Type, out value);
            }

            return false;
        }
    }
}
