/*
 * Builds an IRiskGraph from reader data. It loads the principals, keeping only groups and
 * principals the risk expert flags, then links memberships, then registers transit aliases. This
 * order is needed because both later steps ignore ids that were not added first. Each call to
 * Create reads the data again and returns a new graph.
 */
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    internal class LinkedGraphFactory : ICreationPolicy<IRiskGraph>
    {
        private readonly ICommonReader _reader;
        private readonly IRiskExpert _riskExpert;

        public LinkedGraphFactory(ICommonReader reader, IRiskExpert riskExpert)
        {
            _riskExpert = Throw.IfNullElseReturn(riskExpert, nameof(riskExpert));
            _reader = Throw.IfNullElseReturn(reader, nameof(reader));
        }

        public IRiskGraph Create()
        {
            var inputData = new InputData(_reader.GetPrincipals(), _reader.GetPrincipalMemberships(), _reader.GetTransitPrincipals());
            
            // Count enumerates every principal, including ones that are later filtered out, so the
            // capacity is an upper bound.
            return LoadGraph(inputData.Principals.Count(), inputData);
        }

        private LinkBasedGraph LoadGraph(int graphCapacity, InputData inputData)
        {
            var graph = new LinkBasedGraph(graphCapacity);

            foreach (var principal in inputData.Principals)
            {
                // Groups are always kept so that membership paths through them survive. A user the
                // expert does not flag is left out, and every membership or alias that refers to
                // it is dropped as well.
                if (!IsGroup(principal.Type) && !_riskExpert.IsRiskPrincipal(principal))
                {continue;}

                graph.Add(principal);
            }

            foreach (var principalMembership in inputData.PrincipalsMemberships)
            {
                // A membership where either end was left out in the first loop is ignored.
                graph.AddMembership(principalMembership.ParentId, principalMembership.ChildId);
            }

            foreach (var transitMembership in inputData.TransitPrincipals)
            {
                graph.AddTransitPrincipal(transitMembership.TransitId, transitMembership.PrincipalId);
            }

            return graph;
        }

        private bool IsGroup(PrincipalType type)
        {
            // Three principal types count as groups.
            return type == PrincipalType.SpGroup || type == PrincipalType.CloudGroup ||
                   type == PrincipalType.AadGroup;
        }
    }
}
