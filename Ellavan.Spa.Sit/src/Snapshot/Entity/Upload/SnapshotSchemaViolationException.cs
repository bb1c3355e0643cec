/*
 * Adds the native site collection GUID to the common schema violation exception. Although the
 * property is nullable, this constructor always gives it a value.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer.Common;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class SnapshotSchemaViolationException : Ellavan.Common.SitLib.Upload.Importer.Common.SnapshotSchemaViolationException
    {
        private readonly Guid? siteCollectionId;
        public SnapshotSchemaViolationException(string scUrl, Guid nativeScId, int scId)
            : base(scUrl, scId) {
            this.siteCollectionId = nativeScId;
        }
        public Guid? SiteCollectionId { get { return siteCollectionId; } }
    }
}
