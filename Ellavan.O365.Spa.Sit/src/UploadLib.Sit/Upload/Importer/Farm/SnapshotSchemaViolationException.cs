/*
 * Adds a native site collection id to the shared schema violation exception, whose base
 * constructor receives only the URL and numeric id.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer.Common;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class SnapshotSchemaViolationException : Ellavan.Common.SitLib.Upload.Importer.Common.SnapshotSchemaViolationException
    {
        private readonly string id;

        public SnapshotSchemaViolationException(string scUrl, string nativeScId, int scId) : base(scUrl, scId)
        {
            this.id = nativeScId;
        }

        /// <summary>
        /// Returns the native id string given to the constructor, not the numeric scId passed to
        /// the base.
        /// </summary>
        public string SiteCollectionId
        {
            get { return this.id; }
        }
    }
}
