/*
 * Describes the logons audit category with a single action code and a Logons records builder, and
 * it also carries two readonly flags for failed and successful logons, which are set once in the
 * constructor.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class LogonsAuditObject : OracleAuditObject
    {
        internal readonly bool FailedLogons;
        internal readonly bool SuccessfulLogons;


        public LogonsAuditObject(string instance, string containerName, bool isCluster, bool failedLogons, bool successfulLogons)
            : base(instance, containerName, isCluster)
        {
            FailedLogons = failedLogons;
            SuccessfulLogons = successfulLogons;
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 100;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new Logons(Instance, ContainerNameValue, this.isCluster);

        /// <summary>
        /// C# picks the Visit overload from the static type of this, LogonsAuditObject, which is
        /// what gives double dispatch.
        /// </summary>
        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
