/*
 * Defines the serializable execution states a component reports, from running through partial or
 * full completion to failure.
 */
using System;

namespace Ellavan.Common.ComponentStatus
{
	[Serializable]
	public enum ComponentExecutionState
	{
		RunInProgress,
		CompletedPartially,
		Completed,
		Failed
	}
}
