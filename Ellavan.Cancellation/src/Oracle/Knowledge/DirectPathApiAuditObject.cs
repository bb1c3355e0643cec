/*
 * Describes the direct path API audit object. It yields the action codes 1 and 2 in that order and
 * reports its audit type as DirectPath. It builds a DirectPathAPI records builder from the base
 * class's instance, container name and cluster flag, and hands itself to a knowledge visitor.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
	class DirectPathApiAuditObject : OracleAuditObject
	{
		internal DirectPathApiAuditObject(string instance, string containerName, bool isCluster)
		    : base(instance, containerName, isCluster)
		{
		}

		internal override IEnumerable<int> GetActions()
		{
			yield return 1;
			yield return 2;
		}

		internal override AuditTypes GetAuditType()
		{
			return AuditTypes.DirectPath;
		}

		internal override ActivityRecordsBuilder GetRecordsBuilder()
		{
			return new DirectPathAPI(Instance, ContainerNameValue, isCluster);
		}

		internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
