/*
 * Holds a principal's name and type as a serializable data-contract value whose equality and hash
 * code both come from the Name and Type pair.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC
{
	[Serializable, DataContract]
	internal class UniquePrincipalInfo : IEquatable<UniquePrincipalInfo>
	{
		private string _name;
		private string _type;

		public UniquePrincipalInfo(string name, string type)
		{
			Name = name;
			Type = type;
		}

		[DataMember]
		public string Name
		{
			get => _name;
			set => _name = value;
		}

		[DataMember]
		public string Type
		{
			get => _type;
			set => _type = value;
		}

		protected bool Equals(UniquePrincipalInfo other)
		{
			// Strings compare by ordinal value, and two nulls in the same field count as equal.
			return other != null &&
				   Name == other.Name &&
				   Type == other.Type;
		}

		public override int GetHashCode()
		{
			// A null field adds 0 to the hash, and unchecked lets the multiply wrap instead of
			// throwing.
			unchecked
			{
				return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Type != null ? Type.GetHashCode() : 0);
			}
		}

		/// <summary>
		/// This explicit implementation is reached only through an IEquatable reference and applies
		/// the same rule as the protected Equals.
		/// </summary>
		bool IEquatable<UniquePrincipalInfo>.Equals(UniquePrincipalInfo other)
		{
			return other != null &&
				   Name == other.Name &&
				   Type == other.Type;
		}
	}
}
