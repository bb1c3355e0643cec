/*
 * Extends the common missing-parent exception with the site collection's native GUID, while the
 * URL and the integer id go to the base.
 */
using System;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class MissingParentException : Ellavan.Common.SitLib.Upload.Importer.Farm.MissingParentException
    {
        private readonly Guid nativeSiteCollectionId;
        public MissingParentException( string scUrl, Guid nativeScId, int scId)
             :base(scUrl, scId)  {
            this.nativeSiteCollectionId = nativeScId;
        }

        public Guid SiteCollectionId { get { return nativeSiteCollectionId; } }
    }
}
