/*
 * Reads one site collection's entity lists from a snapshot archive, with one getter per entity
 * kind. Each getter passes the matching entry path from the SiteCollectionPath and a converter to
 * Helper.GetZipArchiveEnumerable. All getters share the reader-creation policy passed in by the
 * owning snapshot reader, which opens the archive entries. This class holds no other state.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader
{
    internal class SiteCollectionReaderArchive : ISiteCollectionReader
    {
        /// <summary>
        /// Supplies the entry path that each getter reads.
        /// </summary>
        private readonly SiteCollectionPath _path;
        /// <summary>
        /// Opens a StreamReader for an entry name. It is owned by the snapshot reader that built
        /// this object, so this class never disposes it.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> _readerCreator;

        public SiteCollectionReaderArchive(SiteCollectionPath path, IContextCreationPolicy<StreamReader, string> readerCreator)
        {
            this._path = Throw.IfNullElseReturn(path, nameof(path));
            this._readerCreator = Throw.IfNullElseReturn(readerCreator, nameof(readerCreator));
        }

        public IEnumerable<int> GetAdministrators()
        {
            // The converter is int.Parse, so text that is not a plain integer raises
            // FormatException when the helper applies it.
            return Helper.GetZipArchiveEnumerable(this._path.Administrators, this._readerCreator, int.Parse);
        }

        public IEnumerable<PrincipalPermission> GetPrincipalPermissions()
        {
            return Helper.GetZipArchiveEnumerable(this._path.PrincipalPermission, this._readerCreator, PrincipalPermission.ConvertFromCsv);
        }

        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships()
        {
            return Helper.GetZipArchiveEnumerable(this._path.SpoGroupMembership, this._readerCreator, SpoGroupMembership.ConvertFromCsv);
        }

        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions()
        {
            return Helper.GetZipArchiveEnumerable(this._path.SpoGroupPermission, this._readerCreator, SpoGroupPermission.ConvertFromCsv);
        }

        public IEnumerable<SpoGroup> GetSpoGroups()
        {
            return Helper.GetZipArchiveEnumerable(this._path.SpoGroup, this._readerCreator, SpoGroup.ConvertFromCsv);
        }

        public IEnumerable<SpoObject> GetSpoObjects()
        {
            return Helper.GetZipArchiveEnumerable(this._path.SpoObject, this._readerCreator, SpoObject.ConvertFromCsv);
        }
    }
}
