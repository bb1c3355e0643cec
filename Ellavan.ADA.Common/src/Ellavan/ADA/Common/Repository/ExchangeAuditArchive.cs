/*
 * Audit archive whose membership part lives in a fixed subfolder of the given path. The membership
 * store and the merged-snapshot mutex name part are both rooted in that subfolder, and Membership
 * returns the single instance built here.
 */
using System.IO;
using Ellavan.ADA.Common.DirectorySynchronization;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common.Repository
{
    public class ExchangeAuditArchive : AuditArchive
    {
        private readonly MembershipAuditArchive membership;

        public ExchangeAuditArchive(string path)
        {
            string writableAuditArchiveBaseDirectory = Path.Combine(path, AdAttributeNames.LookupKeyC);
            // Path.Combine only joins strings here; nothing is created on disk.
            string mergedSnapshotMutexNamePart = Path.Combine(writableAuditArchiveBaseDirectory, AdAttributeNames.LookupKeyD);

            membership = new MembershipAuditArchive(Path.Combine(writableAuditArchiveBaseDirectory, UntranslatableRes.MembershipRepositoryCommonDirectory), mergedSnapshotMutexNamePart);
        }

        public override MembershipAuditArchive Membership
        {
            get
            {
                return membership;
            }
        }
    }
}
