// Lost from the tree; written from its callers (the snapshot converters and readers) and from the
// writer of the same lines, GraphObjectSnapshotFormatter: "<ObjectId>;Name:value;Name:value", each
// value escaped by StringEscaper.
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.AzureAd.Snapshot
{
    public static class StorageStringConvertor
    {
        /// <summary>The key under which the record's leading object id is returned.</summary>
        public const string ObjectIdPropName = "ObjectId";

        /// <summary>
        /// The record's properties by name, values unescaped; the leading field is the object id.
        /// A field with no name/value delimiter after the first is skipped.
        /// </summary>
        public static IDictionary<string, string> ConvertFromStorageString(this string line)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(line))
                return result;

            string[] fields = line.Split(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER);
            result[ObjectIdPropName] = StringEscaper.UnescapeString(fields[0]);
            for (int i = 1; i < fields.Length; i++)
            {
                int delimiter = fields[i].IndexOf(StringEscaper.SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER);
                if (delimiter <= 0)
                    continue;
                result[fields[i].Substring(0, delimiter)] = StringEscaper.UnescapeString(fields[i].Substring(delimiter + 1));
            }

            return result;
        }
    }
}
