using System;

namespace Ellavan.Common.ComponentStatus
{
	/// <summary>
	/// The component for status set
	/// </summary>
	public interface IComponentStatusSetter
	{
		/// <summary>
		/// Creates <see cref="ScopeOperationStatusSummary"/> for a specified scope
		/// </summary>
		void SetScopeStatus(Guid scopeId, ComponentExecutionState state, string description);

		/// <summary>
		/// Creates <see cref="OperationStatusSummary"/>
		/// </summary>
		void SetContainerStatus(ComponentExecutionState state, string description);
	}
}
