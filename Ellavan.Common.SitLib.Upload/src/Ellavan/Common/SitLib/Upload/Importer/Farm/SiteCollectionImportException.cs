using System;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    /// <summary>
    /// A failure while importing one site collection: keeps its URL and snapshot id. The message is
    /// the inner failure's, which the session messages show after the URL.
    /// </summary>
    [Serializable]
    public class SiteCollectionImportException : Exception
    {
        readonly string scUrl;
        readonly int scId;

        public SiteCollectionImportException(string scUrl, int scId, Exception ex)
            : base(ex != null ? ex.Message : null, ex)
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
