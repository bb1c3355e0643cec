#pragma warning disable 1591
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Attempts
{
	/// <summary>
	/// Values start at 1, so a default zero on the wire matches no named state.
	/// </summary>
	[DataContract( Name = "AttemptState", Namespace = "sqla" )]
	public enum AttemptState
	{
		[EnumMember]
		Planned = 1,
		[EnumMember]
		Started = 2,
		[EnumMember]
		Finished = 3,

		// The same three states under the names that AttemptState.OtherNames.cs (Scheduled, InProgress)
		// and OperationServiceCore.OnStart (Initiated, Running) use. Without [EnumMember] they
		// are not written to the wire; the named states above are.
		Scheduled = Planned,
		InProgress = Started,
		Initiated = Planned,
		Running = Started,
	}
}
