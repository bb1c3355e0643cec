/*
 * Extends the shared missing-parent exception with the site collection's native id, which the base
 * does not take; the URL and numeric id go to the base constructor.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    [Serializable]
    public class MissingParentException : Ellavan.Common.SitLib.Upload.Importer.Farm.MissingParentException
    {
        private readonly string m_scNativeId;
        public MissingParentException(string scUrl, string nativeScId, int scId)
            : base(scUrl, scId)
        {
            m_scNativeId = nativeScId;
        }

        public string SiteCollectionId => m_scNativeId;
    }
}
