/*
 * Extends the shared site collection import exception with the native site collection id string,
 * which the base constructor does not receive and which is kept here as read-only.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class SiteCollectionImportException : Ellavan.Common.SitLib.Upload.Importer.Farm.SiteCollectionImportException
    {
        private readonly string _siteCollectionId;

        public SiteCollectionImportException(string scUrl, string nativeScId, int scId, Exception ex)
            : base(scUrl, scId, ex)
        {
            _siteCollectionId = nativeScId;
        }

        public string SiteCollectionId
        {
            get { return _siteCollectionId; }
        }
    }
}
