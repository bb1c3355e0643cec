/*
 * Builds the archive folder paths under one root. A subfolder named by AdAttributeNames.LookupKeyA
 * contains the membership folder and a folder named by LookupKeyD, and both paths are given to the
 * MembershipAuditArchive exposed as Membership. Only paths are built here; no folders are created.
 */
using System.IO;

namespace Ellavan.ADA.Common.Repository
{
    public class ActiveDirectoryAuditArchive : AuditArchive
    {
		private readonly MembershipAuditArchive membership;
        public ActiveDirectoryAuditArchive(string path)
        {
			string activeDirectoryDirectory = Path.Combine(path, AdAttributeNames.LookupKeyA);
			string truncatedChangesFolder = Path.Combine(activeDirectoryDirectory, AdAttributeNames.LookupKeyD);
			membership = new MembershipAuditArchive(Path.Combine(activeDirectoryDirectory, ArchiveFolderNames.MEMBERSHIPFOLDER), truncatedChangesFolder);
        }

        public override MembershipAuditArchive Membership
        {
            get { return this.membership; }
        }
    }
}
