using System;
using System.Collections.Generic;

namespace Ellavan.ADA.SitServiceWorkflow
{
	/// <summary>
	/// Represents a simple version of the object in Active Directory at the given point in time.
	/// </summary>
	public class BasicMember
	{
		private Guid objectGuid;

		private string objectType;

		/// <summary>
		/// Properties can only be changed in place, because the dictionary reference itself cannot
		/// be replaced.
		/// </summary>
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		/// <summary>Gets or sets the object guid.</summary><value>The object guid.</value>
		public Guid ObjectGuid
		{
			get { return objectGuid; }
			set { objectGuid = value; }
		}

		/// <summary>Gets or sets the type of the object.</summary><value>The type of the object.</value>
		public string ObjectType
		{
			get { return objectType; }
			set { objectType = value; }
		}

		/// <summary>Gets the properties.</summary><value>The properties.</value>
		public Dictionary<string, string> Properties
		{
			get { return properties; }
		}
	}
}
