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
	}
}
