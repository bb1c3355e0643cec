/*
 * Data contract for an id/value pair, serialized under the names "id" and "value".
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
	[DataContract]
	public class ExtendedProperty
	{
		[DataMember(Name = "id")]
		public string Id { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}
}
