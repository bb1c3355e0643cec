using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.ADA.SitServiceWorkflow
{
	/// <summary>The basic group.</summary>
	public class BasicGroup : ICloneable<BasicGroup>
	{
		private Guid objectGuid;

		private string sidInversedBytes;

		private int groupType;

		private List<BasicGroup> childGroups = new List<BasicGroup>();

		private List<BasicMember> childMembers = new List<BasicMember>();

		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		/// <summary>Gets or sets the object guid.</summary><value>The object guid.</value>
		public Guid ObjectGuid
		{
			get { return objectGuid; }
			set { objectGuid = value; }
		}

		/// <summary>
		/// Gets or sets the sid inversed bytes in the Base64 string representation.
		/// </summary>
		/// <value>The sid inversed bytes.</value>
		public string SidInversedBytes
		{
			get { return sidInversedBytes; }
			set { sidInversedBytes = value; }
		}

		/// <summary>Gets or sets the group type.</summary><value>The group type.</value>
		public int GroupType
		{
			get { return groupType; }
			set { groupType = value; }
		}

		/// <summary>
		/// Gets or sets the direct child groups of the group.
		/// </summary>
		/// <value>The child groups.</value>
		public List<BasicGroup> ChildGroups
		{
			get { return childGroups; }
			set { childGroups = value; }
		}

		/// <summary>
		/// Gets or sets the list of group members which this group directly refers.
		/// </summary>
		/// <value>The child members.</value>
		public List<BasicMember> ChildMembers
		{
			get { return childMembers; }
			set { childMembers = value; }
		}

		/// <summary>Gets the properties.</summary><value>The properties.</value>
		public Dictionary<string, string> Properties
		{
			get { return properties; }
		}

		/// <summary>Creates a new object that is a copy of the current instance.</summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public BasicGroup Clone()
		{
			// Scalar fields are copied directly. The new instance starts with empty lists and an
			// empty dictionary of its own.
			var clone = new BasicGroup
					  {
							ObjectGuid = ObjectGuid, SidInversedBytes = SidInversedBytes, GroupType = GroupType
					  };
			// Shallow copy: the clone gets new lists, but they hold the same child group and
			// member instances as this group.
			clone.ChildGroups.AddRange(ChildGroups);
			clone.ChildMembers.AddRange(ChildMembers);
			// Properties are copied entry by entry because the dictionary is read-only on the
			// property and cannot be assigned.
			foreach (var pair in Properties)
			{
				// Add cannot hit a duplicate key here, since the clone's dictionary starts empty
				// and the source keys are unique.
				clone.Properties.Add(pair.Key, pair.Value);
			}
			return clone;
		}
	}
}
