using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.OperationService.Exceptions
{
	/// <summary>
	/// Thrown by an operation that has already logged its own failures (one per item) and reports
	/// them together, so the run is recorded as failed.
	/// </summary>
	public class InternallyHandledOperationException : AggregateException
	{
		public InternallyHandledOperationException(IEnumerable<Exception> innerExceptions)
			: base(Properties.Resources.InternallyHandledOperationExceptionMessage, innerExceptions)
		{
		}
	}
}
