/*
 * Holds conversion settings: whether to include the object GUID (true by default), an attribute
 * list that is null until set, and per-attribute string converters. Callers add converters to the
 * exposed dictionary, and its keys ignore case, so Name and name are one entry.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class SnapshotConvertOptions
    {
        private bool includeObjectGuid = true;
        private string[] attributes;
        private readonly Dictionary<string, System.Func<string, string>> attributeConvertCallback = new Dictionary<string, System.Func<string, string>>(System.StringComparer.OrdinalIgnoreCase);

        public SnapshotConvertOptions()
        {
        }

        public bool IncludeObjectGuid
        {
            get { return includeObjectGuid; }
            set { includeObjectGuid = value; }
        }

        public string[] Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        public Dictionary<string, System.Func<string, string>> AttributeConvertCallback
        {
            get { return attributeConvertCallback; }
        }
    }
}
