/*
 * Adds two fixed sessions, in folders named "0" and "0.old" under the same root, next to the
 * date-keyed ones; deletion clears both before the inherited deletion runs.
 */
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.ContainerSessions
{
    internal class FolderContainerSessionsExtended : FolderContainerSessions, IContainerSessionsExtended
    {
        public FolderContainerSessionsExtended(string rootFolder, IContextLockPolicy<string> contextLockPolicy)
            : base(rootFolder, contextLockPolicy)
        {
        }


        /// <summary>
        /// Each access builds a new session object over the folder path.
        /// </summary>
        public ISession ZeroSession => CreateItem(GetPath("0"));
        public ISession DatabaseSession => CreateItem(GetPath("0.old"));


        internal override void Delete()
        {
            GetPathSession(GetPath("0")).Delete();
            GetPathSession(GetPath("0.old")).Delete();
            base.Delete();
        }
    }
}
