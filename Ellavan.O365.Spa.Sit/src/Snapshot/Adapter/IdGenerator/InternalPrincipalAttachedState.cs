/*
 * Immutable pairing of an internal principal id with its AttachedState, holding both values
 * exactly as passed to the constructor.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator
{
	internal class InternalPrincipalAttachedState
	{
		private readonly int internalPrincipalId;
		private readonly AttachedState state;

		public InternalPrincipalAttachedState(int internalPrincipalId, AttachedState state)
		{
			this.internalPrincipalId = internalPrincipalId;
			this.state = state;
		}

		public int InternalPrincipalId => this.internalPrincipalId;


		public AttachedState State => this.state;
	}
}
