/*
 * Describes the Data Pump audit object. It yields the action codes 2, 1 and 3 in that order and
 * reports its audit type as Datapump. It builds a Datapump records builder from the instance,
 * container name and cluster flag given to the base constructor, and hands itself to a knowledge
 * visitor.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
	class DatapumpAuditObject : OracleAuditObject
	{
		internal DatapumpAuditObject(string instance, string containerName, bool isCluster)
		    : base(instance, containerName, isCluster)
		{
		}

		internal override IEnumerable<int> GetActions()
		{
			yield return 2;
			yield return 1;
			yield return 3;
		}

		internal override AuditTypes GetAuditType()
		{
			return AuditTypes.Datapump;
		}

		internal override ActivityRecordsBuilder GetRecordsBuilder()
		{
			return new Datapump(Instance, ContainerNameValue, isCluster);
		}

		internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
