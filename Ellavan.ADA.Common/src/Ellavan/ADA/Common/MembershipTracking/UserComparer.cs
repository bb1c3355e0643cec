/*
 * Treats two IUser values as equal when their domain names and user names match, ignoring case.
 * The hash uppercases both names before combining them, so names that differ only in case hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class UserComparer : IEqualityComparer<IUser>
    {
        public bool Equals(IUser user1, IUser user2)
        {
            return (String.Compare(user1.DomainName, user2.DomainName, true) == 0 && String.Compare(user1.UserName, user2.UserName, true) == 0);
        }

        public int GetHashCode(IUser user)
        {
            return user.DomainName.ToUpper().GetHashCode() ^ user.UserName.ToUpper().GetHashCode();
        }
    }
}
