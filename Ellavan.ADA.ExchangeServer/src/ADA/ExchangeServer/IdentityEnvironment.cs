/*
 * Finds one Active Directory user in a stream of deserialized objects and builds a
 * SecurityPrincipal from it. The caller feeds classes and members, in stream order, to the two
 * Evaluate overloads. Each ADUser class is remembered, and when a later Name member equals
 * Identity, that class is read for its distinguished name, SID, name and GUID. After the first
 * match all further input is ignored, and GetSecurityPrincipal returns the result, or null before
 * then.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Serialization.Deserialized;
using System.Security.Principal;

namespace Ellavan.ADA.ExchangeServer
{
	public class IdentityEnvironment : RuntimeEnvironment
	{
		private SecurityPrincipal securityPrincipal;
		private DeserializedClass identityClass;
		private bool found;
		private readonly string identity;
		private readonly string attributeName;
		/// <summary>
		/// Gate for name matching: it stays true unless the two-argument constructor gets a
		/// non-empty attribute name, in which case it opens only when a member named "Variable:
		/// attributeName" carries that same name.
		/// </summary>
		private bool bIdentityFound = true;

		public IdentityEnvironment(string identity)
		{
			this.identity = identity;
		}

		public IdentityEnvironment(string identity, string attributeName)
			: this(identity)
		{
			this.attributeName = attributeName;
			bIdentityFound = string.IsNullOrEmpty(AttributeName);
		}

		public SecurityPrincipal GetSecurityPrincipal()
		{
			return securityPrincipal;
		}

		public string Identity
		{
			get { return identity; }
		}

		public string AttributeName
		{
			get { return attributeName; }
		}

		public override void Evaluate(DeserializedClass instance)
		{
			if (found) return;

			// Only the latest ADUser class is kept, so its Name member must arrive after it and
			// before the next ADUser class.
			if (((DeserializedInstance)instance).Type?.Name == "Microsoft.ActiveDirectory.Management.ADUser")
			{
				identityClass = instance;
			}
		}

		public override void Evaluate(DeserializedMember instance)
		{
			if (found) return;

			if (!bIdentityFound)
			{
				if ("Variable: attributeName".Equals(instance.Name, System.StringComparison.OrdinalIgnoreCase))
				{
                    if (instance.Value is DeserializedPrimitive attribute && AttributeName.Equals(attribute.Value as string, System.StringComparison.OrdinalIgnoreCase))
                    {
                        bIdentityFound = true;
                    }
                }

				// Returns even when the gate has just opened, so that same member is never also
				// tested as a Name.
				return;
            }

			if (instance.Name.EqualsOrdinalIgnoreCase("Name"))
			{
				if (instance.Value is DeserializedPrimitive variable && variable.Value is string name && Identity.EqualsOrdinalIgnoreCase(name))
				{
					// Reads the ADUser class captured by the other overload; an ADUser class must
					// have been evaluated before this member for identityClass to be set.
					securityPrincipal = GetPrincipal(identityClass);
					found = true;
				}
			}
		}

		/// <summary>
		/// Copies four members, matched by case-insensitive name; other members and non-member
		/// items are skipped, and a null SID value leaves Sid unset.
		/// </summary>
		private static SecurityPrincipal GetPrincipal(DeserializedClass classObject)
		{
			DeserializedMember member = null;
			var principal = new SecurityPrincipal();

			foreach (var item in classObject.Members)
			{
				var propertyValue = item as DeserializedMember;
				member = propertyValue;
				if (member == null)
				{
					continue;
				}
				if (member.Name.EqualsOrdinalIgnoreCase("DistinguishedName"))
				{
					principal.DistinguishedName = ((DeserializedPrimitive)member.Value).Value as string;
				}
				else if (member.Name.EqualsOrdinalIgnoreCase("SID"))
				{
					var value = (DeserializedPrimitive)member.Value;
					if (value != null && value.Value != null)
					{
						principal.Sid = new SecurityIdentifier(value.Value as string);
					}

				}
				else if (member.Name.EqualsOrdinalIgnoreCase("Name"))
				{
					principal.Name = ((DeserializedPrimitive)member.Value).Value as string;
				}
				else if (member.Name.EqualsOrdinalIgnoreCase("ObjectGUID"))
				{
					principal.Guid = BinaryDeserializedConverter.ConvertToGuid(member.Value as DeserializedClass);
				}
			}

			return principal;
		}
	}
}
