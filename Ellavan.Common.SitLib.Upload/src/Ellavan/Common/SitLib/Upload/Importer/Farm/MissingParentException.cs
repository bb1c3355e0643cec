using System;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    /// <summary>
    /// A site collection whose parent objects are missing from the snapshot: keeps its URL and
    /// snapshot id.
    /// </summary>
    [Serializable]
    public class MissingParentException : Exception
    {
        readonly string scUrl;
        readonly int scId;

        public MissingParentException(string scUrl, int scId)
        {
            this.scUrl = scUrl;
            this.scId = scId;
        }

        public string SiteCollectionUrl
        {
            get
            {
                return scUrl;
            }
        }

        public int SiteCollectionSnapshotId
        {
            get
            {
                return scId;
            }
        }
    }
}
