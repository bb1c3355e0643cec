using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.CommandExecution;
using Ellavan.Common.Powershell;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its callers (PermissionCollectorWorkerCreator's SID and
    /// send-as workers): looks the principals that the snapshot does not hold yet up on the
    /// connection, in batches of the given size, and returns them parsed; the caller appends them.
    /// </summary>
    public class BatchSecurityPrincipalResolver
    {
        private readonly ISecurityPrincipalSnapshot snapshot;

        private readonly uint batchSize;

        public BatchSecurityPrincipalResolver(ISecurityPrincipalSnapshot snapshot, int batchSize)
        {
            this.snapshot = snapshot;
            this.batchSize = (uint)batchSize;
        }

        /// <summary>Resolves by SID.</summary>
        public IEnumerable<PSSecurityPrincipal> ResolveMissing(IPowershellConnection connection, IEnumerable<SecurityIdentifier> sids)
        {
            var missing = sids.Where(sid => !this.snapshot.ContainsSecurityIdentifier(sid)).Select(sid => sid.Value).Distinct().ToList();
            return this.Resolve(connection, GetSecurityPrincipalCreatorFactory.GetCreatorBySid(this.batchSize, missing), missing.Count);
        }

        /// <summary>Resolves by identity (name, UPN or distinguished name).</summary>
        public IEnumerable<PSSecurityPrincipal> ResolveMissing(IPowershellConnection connection, IEnumerable<string> identities)
        {
            var missing = identities.Where(id => !this.snapshot.Contains(id)).Distinct().ToList();
            return this.Resolve(connection, GetSecurityPrincipalCreatorFactory.GetCreatorByIdentity(this.batchSize, missing), missing.Count);
        }

        private IEnumerable<PSSecurityPrincipal> Resolve(IPowershellConnection connection, IRangeCommandCreator creator, int count)
        {
            var result = new List<PSSecurityPrincipal>();
            if (count == 0)
            {
                return result;
            }
            using (var psObjects = new PsObjectsEnumerator(connection, creator))
            {
                while (psObjects.MoveNext())
                {
                    result.Add(PSSecurityPrincipalParser.Parse(psObjects.Current));
                }
            }
            return result;
        }
    }
}
