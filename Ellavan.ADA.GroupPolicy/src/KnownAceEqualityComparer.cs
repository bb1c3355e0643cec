/*
 * Compares KnownAce entries by value. Two entries are equal when their security identifier, access
 * mask, inherited flag and ACE type all match.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace Ellavan.ADA.GroupPolicy
{
	internal class KnownAceEqualityComparer : IEqualityComparer<KnownAce>
	{
		public bool Equals(KnownAce x, KnownAce y)
		{
			if (x.SecurityIdentifier.Equals(y.SecurityIdentifier) && x.AccessMask.Equals(y.AccessMask) && x.IsInherited.Equals(y.IsInherited) && x.AceType.Equals(y.AceType))
            {
				return true;
            }
			return false;
		}

		public int GetHashCode(KnownAce ace)
		{
			// Only the identifier and the access mask feed the hash. Entries that are equal share
			// both values, so they always hash alike.
			return ace.SecurityIdentifier.GetHashCode() ^ ace.AccessMask;
		}
	}
}
