/*
 * Pairs a nested-set group with one member and compares pairs by value. Two pairs are equal when
 * both the group and the member object GUIDs match, and the hash XORs those two GUID hashes, so
 * equal pairs hash alike.
 */
using Ellavan.O365.AzureAd.Snapshot;
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class MemberOf
    {
        public NsGroup Group { get; set; }
        public BasicMember Member { get; set; }

        #region Base members

        public override bool Equals(object obj)
        {
            MemberOf memOf = obj as MemberOf;

            if (memOf != null)
            {
                return Equals(memOf);
            }

            return false;
        }

        /// <summary>
        /// Throws if memOf is null, or if either pair lacks a Group or Member.
        /// </summary>
        public bool Equals(MemberOf memOf)
        {
            if (memOf.Group.ObjectGuid == Group.ObjectGuid)
            {
                return memOf.Member.ObjectGuid == Member.ObjectGuid;
            }

            return false;
        }

        public override int GetHashCode()
        {
            Guid member = Group.ObjectGuid;

            return member.GetHashCode() ^ Member.ObjectGuid.GetHashCode();
        }

        #endregion
    }
}
