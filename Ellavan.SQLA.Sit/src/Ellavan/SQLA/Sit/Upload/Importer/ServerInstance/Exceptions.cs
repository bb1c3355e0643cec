/*
 * Defines three serializable import exceptions for this server-instance namespace, each deriving
 * from the class of the same name in the shared importer library. Each constructor forwards the
 * URL and the integer id to its base; the import failure also forwards the inner exception. The
 * native string id is stored separately and exposed read-only as SiteCollectionId. Callers can
 * therefore catch either the shared base type or this more specific one.
 */
using System;
using System.Security.Permissions;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Upload.Importer.Common;

namespace Ellavan.SQLA.Sit.Upload.Importer.ServerInstance
{
    [Serializable]
    public class MissingParentException : Ellavan.Common.SitLib.Upload.Importer.Farm.MissingParentException
    {
        /// <summary>
        /// Native identifier string, kept apart from the integer id that the base receives; it is
        /// stored exactly as passed, null included.
        /// </summary>
        private readonly string _siteCollectionId;

        public MissingParentException(String scUrl, string nativeScId, int scId)
            : base(scUrl, scId)
        {
            this._siteCollectionId = nativeScId;
        }

        public string SiteCollectionId
        {
            get
            {
                return this._siteCollectionId;
            }
        }
    }

    [Serializable]
    public class SiteCollectionImportException : Ellavan.Common.SitLib.Upload.Importer.Farm.SiteCollectionImportException
    {
        private readonly string _siteCollectionId;

        public SiteCollectionImportException(string scUrl, string nativeScId, int scId, Exception ex)
            : base(scUrl, scId, ex)
        {
            this._siteCollectionId = nativeScId;
        }
        public string SiteCollectionId
        {
            get
            {
                return this._siteCollectionId;
            }
        }
    }

    [Serializable]
    public class SnapshotSchemaViolationException : Ellavan.Common.SitLib.Upload.Importer.Common.SnapshotSchemaViolationException
    {
        private readonly string _siteCollectionId;

        public SnapshotSchemaViolationException(string scUrl, string nativeScId, int scId)
            : base(scUrl, scId)
        {
            this._siteCollectionId = nativeScId;
        }
        public string SiteCollectionId
        {
            get
            {
                return this._siteCollectionId;
            }
        }
    }
}
