/*
 * Data contract for one taxonomy returned by the Ixdevo API, binding each property to a camelCase
 * serialized member through its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
	[DataContract]
	public class IxdevoTaxonomy
	{
		/// <summary>
		/// The serialized name comes from the attribute, so a property can be renamed freely, while
		/// changing a Name string breaks the mapping for that member.
		/// </summary>
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "description")]
		public string Description { get; set; }

		[DataMember(Name = "contentFilter")]
		public string ContentFilter { get; set; }

		/// <summary>
		/// Type and TypeId travel as separate members, a text form and a numeric id; nothing here
		/// keeps them consistent.
		/// </summary>
		[DataMember(Name = "type")]
		public string Type { get; set; }

		[DataMember(Name = "typeId")]
		public int TypeId { get; set; }

		[DataMember(Name = "isOffline")]
		public bool IsOffline { get; set; }

		[DataMember(Name = "countMode")]
		public string CountMode { get; set; }

		/// <summary>
		/// Same pairing as Type and TypeId: a text mode plus its numeric id, both stored as
		/// delivered.
		/// </summary>
		[DataMember(Name = "defaultClueCreationMode")]
		public string DefaultClueCreationMode { get; set; }

		[DataMember(Name = "defaultClueCreationModeId")]
		public int DefaultClueCreationModeId { get; set; }

		[DataMember(Name = "defaultClueScore")]
		public int DefaultClueScore { get; set; }

		[DataMember(Name = "synchroniseTerms")]
		public bool SynchroniseTerms { get; set; }

		/// <summary>
		/// These identifiers are kept as plain strings with no parsing or validation.
		/// </summary>
		[DataMember(Name = "sourceNodeSetId")]
		public string SourceNodeSetId { get; set; }

		[DataMember(Name = "termStoreId")]
		public string TermStoreId { get; set; }

		[DataMember(Name = "groupId")]
		public string GroupId { get; set; }

		[DataMember(Name = "groupName")]
		public string GroupName { get; set; }

		[DataMember(Name = "location")]
		public string Location { get; set; }
	}
}
