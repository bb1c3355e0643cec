/*
 * Extends the common site collection import exception with the site collection's native GUID,
 * passing the URL, the integer id and the inner exception to the base.
 */
using System;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class SiteCollectionImportException:Ellavan.Common.SitLib.Upload.Importer.Farm.SiteCollectionImportException
    {
        private readonly Guid nativeSiteCollectionId;
        public SiteCollectionImportException ( string scUrl, Guid nativeScId, int scId, Exception ex)
             :base(scUrl, scId, ex)  {
            this.nativeSiteCollectionId = nativeScId;
        }
        public Guid SiteCollectionId { get { return nativeSiteCollectionId; } }
    }
}
