/*
 * Maps session dates to subfolders of a root folder and exposes each subfolder as a PathSession
 * that shares one context lock policy. Each date key is turned into a folder name as a
 * universal-time-zone string through DateTimeHelper, and parsed back the same way. Each
 * PathSession is created fresh from a path on every request, so nothing is cached here. Deleting
 * the catalog deletes every listed session through its own PathSession before the base deletion
 * runs.
 */
using System;

using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.ContainerSessions
{
    internal class FolderContainerSessions : FolderCatalog<DateTime, ISession>, IContainerSessions
    {
        /// <summary>
        /// Handed to every PathSession this catalog builds, so all of its sessions lock through the
        /// same policy.
        /// </summary>
        private readonly IContextLockPolicy<string> _contextLockPolicy;

        public FolderContainerSessions(string rootFolder, IContextLockPolicy<string> contextLockPolicy)
            : base(rootFolder)
        {
            _contextLockPolicy = Throw.IfNullElseReturn(
                contextLockPolicy,
                "2152_4200");
        }


        internal override void Delete()
        {
            // Each session is removed through its own Delete before base.Delete runs.
            foreach (var group in GetKeyToFolderPairs())
            {
                var pathSession = GetPathSession(group.Value);
                pathSession.Delete();
            }

            base.Delete();
        }


        protected override ISession CreateItem(string folder)
        {
            return GetPathSession(folder);
        }


        protected override string ConvertKeyToFolderName(DateTime key)
        {
            var date = key;

            return DateTimeHelper.ConvertToUniversalTimeZoneString(date);
        }


        protected override bool TryConvertFolderNameToKey(string folder, out DateTime key)
        {
            var dateUniversalTimeZoneString = folder;

            return DateTimeHelper.TryConvertFromUniversalTimeZoneString(
                dateUniversalTimeZoneString,
                out key);
        }


        protected override void DeleteCore(DateTime date)
        {
            // Rebuilds the path with the same naming as ConvertKeyToFolderName, so it matches the
            // folder the date was stored under.
            var pathSession = GetPathSession(GetPath(ConvertKeyToFolderName(date)));
            pathSession.Delete();
        }


        protected PathSession GetPathSession(string path)
        {
            return new PathSession(path, _contextLockPolicy);
        }
    }

}
