/*
 * Wraps a list of SingleAuditStepResult. The constructor makes the list empty, not null, but the
 * setter accepts null.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditStepResults
	{
		private List<SingleAuditStepResult> _results;
		public List<SingleAuditStepResult> Results
		{
			get { return _results; }
			set { _results = value; }
		}

		public AuditStepResults()
		{
			Results = new List<SingleAuditStepResult>();
		}
	}
}
