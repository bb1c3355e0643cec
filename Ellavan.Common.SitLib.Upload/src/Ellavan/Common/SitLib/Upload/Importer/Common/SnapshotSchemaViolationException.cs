/*
 * Exception for a snapshot that breaks the expected schema. The parameterless constructor marks a
 * violation not tied to a site collection. The two-argument constructor marks a
 * site-collection-level violation and records that collection's URL and snapshot id, which the
 * read-only properties expose.
 */
using System;
using System.Collections.Concurrent;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    [Serializable]
    public class SnapshotSchemaViolationException : Exception
    {
        readonly bool isScLevel;
        readonly string scUrl;
        /// <summary>
        /// Nullable, so it stays null when the parameterless constructor is used.
        /// </summary>
        readonly int? scId;

        public SnapshotSchemaViolationException()
        {
            isScLevel = false;
        }

        public SnapshotSchemaViolationException(string scUrl, int scId)
        {
            isScLevel = true;
            this.scUrl = scUrl;
            this.scId = scId;
        }

        public bool IsScLevel
        {
            get
            {
                return isScLevel;
            }
        }

        public string SiteCollectionUrl
        {
            get
            {
                return scUrl;
            }
        }

        public int? SiteCollectionSnapshotId
        {
            get
            {
                return scId;
            }
        }
    }
}
